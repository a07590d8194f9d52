using System;
using System.Drawing;
using System.Windows.Forms;

namespace CPMUtility
{
    /// <summary>
    /// Tab page for an 8-channel PWM output module. Each output is switched on and off with a
    /// button and shown by a lamp; the eight outputs are the bits of object 0x6200 sub 1.
    /// </summary>
    internal class CAN2088 : TabPage
    {
        private CPMUtility MForm;
        private Graphics g;
        private Bitmap img = new Bitmap(340, 250);

        /// <summary>
        /// Last known output byte, bit n = PWM output n. Every toggle changes one bit and writes
        /// the whole byte back.
        /// </summary>
        private uint DO_data;

        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button[] btn_DO = new System.Windows.Forms.Button[8];
        private System.Windows.Forms.Label[] label_DO = new System.Windows.Forms.Label[8];
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Button get_status;

        public CAN2088(CPMUtility main_form)
        {
            InitializeComponent();
            MForm = main_form;
            // Reads the outputs once, so buttons and lamps match the module before the first click.
            DO_Status();
        }

        private void InitializeComponent()
        {
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label8 = new System.Windows.Forms.Label();
            this.get_status = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.White;
            this.pictureBox1.Location = new System.Drawing.Point(12, 110);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(370, 46);
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(18, 21);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(80, 15);
            this.label8.Text = "PWM Output";
            // 
            // get_status
            // 
            this.get_status.Location = new System.Drawing.Point(98, 16);
            this.get_status.Name = "get_status";
            this.get_status.Size = new System.Drawing.Size(110, 23);
            this.get_status.TabIndex = 94;
            this.get_status.Text = "Get output status";
            this.get_status.Click += new System.EventHandler(this.get_status_Click);
            // 
            // label_DO0..label_DO7, btn_DO0..btn_DO7: one row, 40 px apart
            // 
            for (int i = 0; i < 8; i++)
            {
                int x = 33 + 40 * i;

                this.label_DO[i] = new System.Windows.Forms.Label();
                this.label_DO[i].Location = new System.Drawing.Point(x, 56);
                this.label_DO[i].Name = "label_DO" + i;
                this.label_DO[i].Size = new System.Drawing.Size(36, 15);
                this.label_DO[i].Text = "PWM" + i;

                this.btn_DO[i] = new System.Windows.Forms.Button();
                this.btn_DO[i].Location = new System.Drawing.Point(x, 70);
                this.btn_DO[i].Name = "btn_DO" + i;
                this.btn_DO[i].Size = new System.Drawing.Size(27, 23);
                this.btn_DO[i].TabIndex = 85 + i;
                this.btn_DO[i].Text = "on";
                this.btn_DO[i].Click += new System.EventHandler(this.btn_DO_Click);

                this.Controls.Add(this.label_DO[i]);
                this.Controls.Add(this.btn_DO[i]);
            }
            // 
            // CAN2088
            // 
            this.ClientSize = new System.Drawing.Size(402, 330);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.get_status);
            this.Name = "CAN2088";
            this.Text = "Demo";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.CAN2088_Paint);
            this.ResumeLayout(false);

            g = System.Drawing.Graphics.FromImage(img);
            g.Clear(System.Drawing.Color.White);
        }

        /// <summary>
        /// Draws one 15-pixel lamp into the bitmap: green-yellow when on, gray when off.
        /// </summary>
        private void drawLed(int x, int y, bool a)
        {
            SolidBrush MyBrush;
            if (a)
            {
                MyBrush = new SolidBrush(Color.GreenYellow);
            }
            else
            {
                MyBrush = new SolidBrush(Color.Gray);
            }
            g.FillEllipse(MyBrush, x, y, 15, 15);
            pictureBox1.Refresh();
        }

        /// <summary>
        /// Shows output i from DO_data: a lit output's button offers "off", an unlit one "on".
        /// </summary>
        private void ShowOutput(int i)
        {
            bool on = (DO_data & (1u << i)) != 0;
            btn_DO[i].Text = on ? "off" : "on";
            drawLed(23 + 40 * i, 10, on);
        }

        /// <summary>
        /// Reads 0x6200 sub 1 and redraws all buttons and lamps. A failed read counts as all
        /// outputs off.
        /// </summary>
        public void DO_Status()
        {
            uint RDLen;
            byte[] RData = new byte[100];

            DO_data = 0;
            if (MForm.API.SDOReadData(MForm.API.NodeNo, 0x6200, 0x01, out RDLen, RData) == 0)
            {
                DO_data = RData[0];
            }

            for (int i = 0; i < 8; i++)
            {
                ShowOutput(i);
            }
        }

        /// <summary>
        /// Shared by all 8 buttons. The caption gives the direction: "on" sets the output's bit,
        /// "off" clears it. The whole byte is written, so the other outputs keep their cached
        /// values.
        /// </summary>
        private void btn_DO_Click(object sender, EventArgs e)
        {
            ushort Index;
            byte SubIndex;
            ushort TDLen;
            ushort RDLen;
            byte[] RData = new byte[100];
            byte[] TData = new byte[4];
            int i = Array.IndexOf(btn_DO, sender);

            if (btn_DO[i].Text == "on")
            {
                DO_data |= (1u << i);
            }
            else
            {
                DO_data &= ~(1u << i);
            }
            ShowOutput(i);

            Index = 0x6200;
            SubIndex = 0x01;
            TDLen = 1;
            TData[0] = (byte)DO_data;
            MForm.API.SDOWriteData(MForm.API.NodeNo, Index, SubIndex, TDLen, TData, out RDLen, RData);
        }

        private void get_status_Click(object sender, EventArgs e)
        {
            DO_Status();
        }

        private void CAN2088_Paint(object sender, PaintEventArgs e)
        {
            pictureBox1.Image = img;
        }
    }
}
