/*
 * Extends the analog input page with two analog outputs. The constructor hands the base VoltRanges
 * and a channel count of 5. It also overrides the base's InitializeExtraControls hook, which the
 * base calls from its own InitializeComponent, to build a panel of output controls. The output
 * buttons forward to CAN2024's static AO_Send and AO_Read with this panel's controls, so the
 * inputs and outputs share the page but share no state.
 */
using System;
using System.Windows.Forms;

namespace CPMUtility
{
    /// <summary>
    /// Tab page for an analog input and output module: CAN2017's page for the 5 inputs (its
    /// ranges, channels 0..4, TPDO2 and 3), and the 2 outputs of -10 V to +10 V sent and read
    /// at object 0x6411 by CAN2024's code.
    /// </summary>
    internal class CAN2026 : CAN2017
    {
        Panel groupBox3;
        Label label1;
        Label label2;
        Label label3;
        ComboBox comboBox_AO;
        TextBox textBox_AO;
        Button Btn_AOSend;
        Button Btn_AORead;

        /// <summary>
        /// With 5 channels, comboBox2 lists 0..4. Start reads channel 4 through TPDO3 (0x1802) at
        /// COB-ID 0x380 + node, from bytes 0 and 1. Stop writes 0x1801 through 0x1801 + (5 - 1) / 4
        /// = 0x1802, both PDOs in use.
        /// </summary>
        public CAN2026(CPMUtility main_form) : base(main_form, VoltRanges, 5)
        {
        }

        /// <summary>
        /// groupBox3 with the analog outputs.
        /// </summary>
        protected override void InitializeExtraControls()
        {
            // Runs inside the base constructor, before this constructor's body and before the base
            // assigns MForm, so MForm is still null here; the handlers below read it only when
            // clicked.
            this.groupBox3 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.comboBox_AO = new System.Windows.Forms.ComboBox();
            this.textBox_AO = new System.Windows.Forms.TextBox();
            this.Btn_AOSend = new System.Windows.Forms.Button();
            this.Btn_AORead = new System.Windows.Forms.Button();
            this.groupBox3.SuspendLayout();
            // 
            // groupBox3: the analog outputs
            // 
            this.groupBox3.Controls.Add(this.label1);
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Controls.Add(this.comboBox_AO);
            this.groupBox3.Controls.Add(this.textBox_AO);
            this.groupBox3.Controls.Add(this.Btn_AOSend);
            this.groupBox3.Controls.Add(this.Btn_AORead);
            // Placed at y 330, the height the base gives ClientSize, so it lies below the input
            // controls; the child locations set below are relative to this panel.
            this.groupBox3.Location = new System.Drawing.Point(12, 330);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(378, 90);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(6, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(80, 15);
            this.label1.Text = "AO channel";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(106, 8);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(80, 15);
            this.label2.Text = "Value (V)";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(6, 60);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(300, 15);
            this.label3.Text = "Analog output range: -10 V to +10 V";
            // 
            // comboBox_AO
            // 
            this.comboBox_AO.Items.Add("0");
            this.comboBox_AO.Items.Add("1");
            this.comboBox_AO.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_AO.Location = new System.Drawing.Point(6, 25);
            this.comboBox_AO.Name = "comboBox_AO";
            this.comboBox_AO.Size = new System.Drawing.Size(80, 20);
            this.comboBox_AO.TabIndex = 60;
            this.comboBox_AO.SelectedIndex = 0;
            // 
            // textBox_AO
            // 
            this.textBox_AO.Location = new System.Drawing.Point(106, 25);
            this.textBox_AO.Name = "textBox_AO";
            this.textBox_AO.Size = new System.Drawing.Size(80, 22);
            this.textBox_AO.TabIndex = 61;
            this.textBox_AO.Text = "0";
            this.textBox_AO.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // Btn_AOSend
            // 
            this.Btn_AOSend.Location = new System.Drawing.Point(206, 24);
            this.Btn_AOSend.Name = "Btn_AOSend";
            this.Btn_AOSend.Size = new System.Drawing.Size(75, 23);
            this.Btn_AOSend.TabIndex = 62;
            this.Btn_AOSend.Text = "Send";
            this.Btn_AOSend.Click += new System.EventHandler(this.Btn_AOSend_Click);
            // 
            // Btn_AORead
            // 
            this.Btn_AORead.Location = new System.Drawing.Point(291, 24);
            this.Btn_AORead.Name = "Btn_AORead";
            this.Btn_AORead.Size = new System.Drawing.Size(75, 23);
            this.Btn_AORead.TabIndex = 63;
            this.Btn_AORead.Text = "Read";
            this.Btn_AORead.Click += new System.EventHandler(this.Btn_AORead_Click);
            //
            // CAN2026
            //
            this.AutoScroll = true;
            this.Controls.Add(this.groupBox3);
            this.groupBox3.ResumeLayout(false);
        }

        private void Btn_AOSend_Click(object sender, EventArgs e)
        {
            // Passes this page's own controls, so the shared static code takes the channel and
            // value from groupBox3.
            CAN2024.AO_Send(MForm, comboBox_AO, textBox_AO);
        }

        private void Btn_AORead_Click(object sender, EventArgs e)
        {
            CAN2024.AO_Read(MForm, comboBox_AO, textBox_AO);
        }
    }
}
