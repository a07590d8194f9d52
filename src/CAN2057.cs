using System;
using System.Drawing;
using System.Windows.Forms;

namespace CPMUtility
{
    /// <summary>
    /// Tab page for a 16-channel digital output module. Each output has an on/off button and a
    /// lamp; DO0..DO7 are object 0x6200 sub 1 and DO8..DO15 are sub 2, one bit per output.
    /// CAN2088 is this page with 8 outputs.
    /// </summary>
    internal class CAN2057 : TabPage
    {
        private CPMUtility MForm;
        private Graphics g;
        private Bitmap img = new Bitmap(340, 250);

        /// <summary>
        /// Last known outputs, bit n = DOn. Every toggle changes one bit and writes back the byte
        /// that holds it.
        /// </summary>
        private uint DO_data;

        /// <summary>
        /// Number of outputs, 8 to a byte of 0x6200.
        /// </summary>
        private readonly int outputs;

        protected System.Windows.Forms.PictureBox pictureBox1;
        protected System.Windows.Forms.Button[] btn_DO;
        protected System.Windows.Forms.Label[] label_DO;
        protected System.Windows.Forms.Label label8;
        private System.Windows.Forms.Button get_status;

        public CAN2057(CPMUtility main_form) : this(main_form, 16)
        {
        }

        protected CAN2057(CPMUtility main_form, int outputs)
        {
            this.outputs = outputs;
            btn_DO = new System.Windows.Forms.Button[outputs];
            label_DO = new System.Windows.Forms.Label[outputs];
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
            this.pictureBox1.Location = new System.Drawing.Point(12, 160);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(370, 60);
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(18, 21);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(80, 15);
            this.label8.Text = "Digital Output";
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
            // label_DO0..label_DO15, btn_DO0..btn_DO15: rows of eight, 40 px apart
            // 
            for (int i = 0; i < outputs; i++)
            {
                int x = 33 + 40 * (i % 8);
                int y = 56 + 50 * (i / 8);

                this.label_DO[i] = new System.Windows.Forms.Label();
                this.label_DO[i].Location = new System.Drawing.Point(x + 1, y);
                this.label_DO[i].Name = "label_DO" + i;
                this.label_DO[i].Size = new System.Drawing.Size(34, 15);
                this.label_DO[i].Text = "DO" + i;

                this.btn_DO[i] = new System.Windows.Forms.Button();
                this.btn_DO[i].Location = new System.Drawing.Point(x, y + 14);
                this.btn_DO[i].Name = "btn_DO" + i;
                this.btn_DO[i].Size = new System.Drawing.Size(27, 23);
                this.btn_DO[i].TabIndex = 85 + i;
                this.btn_DO[i].Text = "on";
                this.btn_DO[i].Click += new System.EventHandler(this.btn_DO_Click);

                this.Controls.Add(this.label_DO[i]);
                this.Controls.Add(this.btn_DO[i]);
            }
            // 
            // CAN2057
            // 
            this.ClientSize = new System.Drawing.Size(402, 330);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.get_status);
            this.Name = GetType().Name;
            this.Text = "Demo";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.CAN2057_Paint);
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
            MyBrush.Dispose();
            pictureBox1.Refresh();
        }

        /// <summary>
        /// Shows output i from DO_data: a lit output's button offers "off", an unlit one "on".
        /// </summary>
        private void ShowOutput(int i)
        {
            bool on = (DO_data & (1u << i)) != 0;
            btn_DO[i].Text = on ? "off" : "on";
            drawLed(23 + 40 * (i % 8), 10 + 25 * (i / 8), on);
        }

        /// <summary>
        /// Reads 0x6200 sub 1 (DO0..DO7) and, with 16 outputs, sub 2 (DO8..DO15) and redraws all
        /// buttons and lamps. A failed read keeps the cached byte.
        /// </summary>
        public void DO_Status()
        {
            uint RDLen;
            byte[] RData = new byte[100];

            for (byte SubIndex = 1; SubIndex <= outputs / 8; SubIndex++)
            {
                if (MForm.API.SDOReadData(MForm.API.NodeNo, 0x6200, SubIndex, out RDLen, RData) == APIClass._00_CPM_NoError)
                {
                    int shift = 8 * (SubIndex - 1);
                    DO_data = DO_data & ~(0xFFu << shift) | (uint)RData[0] << shift;
                }
            }

            for (int i = 0; i < outputs; i++)
            {
                ShowOutput(i);
            }
        }

        /// <summary>
        /// Shared by all buttons. The caption gives the direction: "on" sets the output's bit,
        /// "off" clears it. The whole byte holding the output is written.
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

            // DO0..DO7 go to sub 1, DO8..DO15 to sub 2.
            Index = 0x6200;
            SubIndex = (byte)(i / 8 + 1);
            TDLen = 1;
            TData[0] = (byte)(DO_data >> (8 * (i / 8)));
            if (MForm.API.SDOWriteData(MForm.API.NodeNo, Index, SubIndex, TDLen, TData, out RDLen, RData) != APIClass._00_CPM_NoError)
            {
                // The module did not take the write: the bit goes back and the page shows the
                // module's outputs again.
                DO_data ^= (1u << i);
                DO_Status();
            }
        }

        private void get_status_Click(object sender, EventArgs e)
        {
            DO_Status();
        }

        private void CAN2057_Paint(object sender, PaintEventArgs e)
        {
            pictureBox1.Image = img;
        }
    }
}
