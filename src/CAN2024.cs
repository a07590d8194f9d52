/*
 * Sets and reads back the analog outputs of the node in MForm.API.NodeNo through SDO access to
 * object 0x6411, one sub-index per channel. The Send and Read buttons only forward to the static
 * AO_Send and AO_Read, which take the form and the channel and value controls as arguments and
 * keep no state of their own. Values cross the bus as signed 16-bit words where ±32767 stands for
 * ±10 V.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CPMUtility
{
    /// <summary>
    /// Tab page for a 4-channel analog output module of -10 V to +10 V. Send writes a channel's
    /// value to object 0x6411, Read shows the value the module holds. CAN2026's outputs use the
    /// same AO_Send and AO_Read.
    /// </summary>
    internal class CAN2024 : TabPage
    {
        /// <summary>
        /// Gives the SDO calls and the node number through API; it is assigned after
        /// InitializeComponent, and only the click handlers read it.
        /// </summary>
        private CPMUtility MForm;

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox comboBox_AO;
        private System.Windows.Forms.TextBox textBox_AO;
        private System.Windows.Forms.Button Btn_AOSend;
        private System.Windows.Forms.Button Btn_AORead;

        public CAN2024(CPMUtility main_form)
        {
            InitializeComponent();
            MForm = main_form;
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.comboBox_AO = new System.Windows.Forms.ComboBox();
            this.textBox_AO = new System.Windows.Forms.TextBox();
            this.Btn_AOSend = new System.Windows.Forms.Button();
            this.Btn_AORead = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(18, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(80, 15);
            this.label1.Text = "Channel";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(118, 21);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(80, 15);
            this.label2.Text = "Value (V)";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(18, 72);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(300, 15);
            this.label3.Text = "Analog output range: -10 V to +10 V";
            // 
            // comboBox_AO
            // 
            for (int i = 0; i < 4; i++)
            {
                this.comboBox_AO.Items.Add(i.ToString());
            }
            this.comboBox_AO.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_AO.Location = new System.Drawing.Point(18, 38);
            this.comboBox_AO.Name = "comboBox_AO";
            this.comboBox_AO.Size = new System.Drawing.Size(80, 20);
            this.comboBox_AO.TabIndex = 0;
            this.comboBox_AO.SelectedIndex = 0;
            // 
            // textBox_AO
            // 
            this.textBox_AO.Location = new System.Drawing.Point(118, 38);
            this.textBox_AO.Name = "textBox_AO";
            this.textBox_AO.Size = new System.Drawing.Size(80, 22);
            this.textBox_AO.TabIndex = 1;
            this.textBox_AO.Text = "0";
            this.textBox_AO.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // Btn_AOSend
            // 
            this.Btn_AOSend.Location = new System.Drawing.Point(218, 37);
            this.Btn_AOSend.Name = "Btn_AOSend";
            this.Btn_AOSend.Size = new System.Drawing.Size(75, 23);
            this.Btn_AOSend.TabIndex = 2;
            this.Btn_AOSend.Text = "Send";
            this.Btn_AOSend.Click += new System.EventHandler(this.Btn_AOSend_Click);
            // 
            // Btn_AORead
            // 
            this.Btn_AORead.Location = new System.Drawing.Point(303, 37);
            this.Btn_AORead.Name = "Btn_AORead";
            this.Btn_AORead.Size = new System.Drawing.Size(75, 23);
            this.Btn_AORead.TabIndex = 3;
            this.Btn_AORead.Text = "Read";
            this.Btn_AORead.Click += new System.EventHandler(this.Btn_AORead_Click);
            // 
            // CAN2024
            // 
            this.ClientSize = new System.Drawing.Size(402, 330);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.comboBox_AO);
            this.Controls.Add(this.textBox_AO);
            this.Controls.Add(this.Btn_AOSend);
            this.Controls.Add(this.Btn_AORead);
            this.Name = "CAN2024";
            this.Text = "Demo";
            this.ResumeLayout(false);
        }

        private void Btn_AOSend_Click(object sender, EventArgs e)
        {
            AO_Send(MForm, comboBox_AO, textBox_AO);
        }

        private void Btn_AORead_Click(object sender, EventArgs e)
        {
            AO_Read(MForm, comboBox_AO, textBox_AO);
        }

        /// <summary>
        /// Writes the volts in textBox_AO to the output chosen in comboBox_AO.
        /// </summary>
        internal static void AO_Send(CPMUtility MForm, ComboBox comboBox_AO, TextBox textBox_AO)
        {
            ushort Index;
            byte SubIndex;
            ushort TDLen;
            ushort RDLen;
            byte[] RData = new byte[100];
            byte[] TData = new byte[4];
            double volt;

            // Refuses text that is not a number, or a value outside -10..+10 V, and sends nothing.
            if (!double.TryParse(textBox_AO.Text, out volt))
            {
                MessageBox.Show("Wrong input!! Please input float number!!");
                return;
            }
            // Written as a negated range test so that NaN, which TryParse accepts and which fails
            // every comparison, is refused along with the infinities.
            if (!(volt >= -10 && volt <= 10))
            {
                MessageBox.Show("Wrong output value!! It must be -10 to +10 V.");
                return;
            }

            // Signed 16-bit, little-endian, 32767 = +10 V; channel n is 0x6411 sub n + 1.
            short raw = (short)Math.Round(volt * 32767 / 10);
            Index = 0x6411;
            SubIndex = (byte)(comboBox_AO.SelectedIndex + 1);
            TDLen = 2;
            // Splits the word low byte first: for -2.5 V, raw = Round(-8191.75) = -8192 = 0xE000,
            // so TData holds 00 E0, and only those two bytes go out because TDLen is 2.
            TData[0] = (byte)(raw & 0xFF);
            TData[1] = (byte)((raw >> 8) & 0xFF);
            MForm.API.SDOWriteData(MForm.API.NodeNo, Index, SubIndex, TDLen, TData, out RDLen, RData);
        }

        /// <summary>
        /// Reads the output chosen in comboBox_AO and shows it in volts in textBox_AO.
        /// </summary>
        internal static void AO_Read(CPMUtility MForm, ComboBox comboBox_AO, TextBox textBox_AO)
        {
            ushort Ret;
            uint RDLen;
            byte[] RData = new byte[100];

            Ret = MForm.API.SDOReadData(MForm.API.NodeNo, 0x6411, (byte)(comboBox_AO.SelectedIndex + 1), out RDLen, RData);
            if (Ret != APIClass._00_CPM_NoError)
            {
                // On failure the text box keeps its previous value.
                MessageBox.Show("Read failed, error " + Ret);
                return;
            }

            // Rebuilds the signed word from the first two reply bytes: 00 E0 gives -8192, shown as
            // Round(-2.50008, 3) = -2.5.
            short raw = (short)(RData[0] | (RData[1] << 8));
            textBox_AO.Text = Math.Round(raw * 10.0 / 32767, 3).ToString();
        }
    }
}
