using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

namespace CPMUtility
{
    /// <summary>
    /// Tab page for an 8-channel analog input module: it writes a channel's input range, turns
    /// the module's timed reports on or off, and plots the channel on a 60-sample chart.
    /// CAN2019 and CAN2026 are this page with their own range list and channel count.
    /// </summary>
    internal class CAN2017 : TabPage
    {
        protected CPMUtility MForm;
        Graphics g;
        Pen p;
        /// <summary>
        /// Same size as pictureBox1, so the TOX and TOY coordinates map one to one onto the bitmap.
        /// </summary>
        Bitmap img = new Bitmap(328, 190);
        int count = 0;
        float VoltLast;
        float v_max;
        float v_min;
        string unit;
        /// <summary>
        /// Channel taken at Start; the timer plots this one.
        /// </summary>
        int channel = 0;

        /// <summary>
        /// A page's input ranges in the order of comboBox1: the entry's text, the code written to
        /// 0x2004, and the chart's top, bottom and unit.
        /// </summary>
        protected class Ranges
        {
            public string[] Text;
            public byte[] Code;
            public float[] Max;
            public float[] Min;
            public string[] Unit;
            /// <summary>
            /// The entry comboBox1 shows first.
            /// </summary>
            public int Default;
        }

        /// <summary>
        /// CAN2017's ranges, also CAN2026's: each is -full scale to +full scale.
        /// </summary>
        protected static readonly Ranges VoltRanges = new Ranges
        {
            Text = new[] { "08h:-10 to +10V", "09h:-5 to +5V", "0Ah:-1 to +1V", "0Bh:-500 to +500mV", "0Ch:-150 to +150mV", "0Dh:-20 to +20mA" },
            Code = new byte[] { 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D },
            Max = new float[] { 10, 5, 1, 500, 150, 20 },
            Min = new float[] { -10, -5, -1, -500, -150, -20 },
            Unit = new[] { " V", " V", " V", " mV", " mV", " mA" },
            Default = 0
        };

        readonly Ranges ranges;
        /// <summary>
        /// Number of inputs. They come four to a TPDO, from TPDO2 (0x1801) on.
        /// </summary>
        readonly int channels;

        TextBox textBox3;
        Label label9;
        TextBox textBox2;
        Button Btn_SendStopMsg;
        Button Btn_SendCANMsg;
        System.Windows.Forms.Timer Timer1;
        PictureBox pictureBox1;
        ComboBox comboBox1;
        Panel groupBox1;
        Panel groupBox2;
        ComboBox comboBox2;
        /// <summary>
        /// Scale labels beside the chart, top (Max) to bottom (Min) in quarter steps.
        /// </summary>
        Label[] label_Y = new Label[9];

        public CAN2017(CPMUtility main_form) : this(main_form, VoltRanges, 8)
        {
        }

        protected CAN2017(CPMUtility main_form, Ranges ranges, int channels)
        {
            this.ranges = ranges;
            this.channels = channels;
            v_max = ranges.Max[ranges.Default];
            v_min = ranges.Min[ranges.Default];
            unit = ranges.Unit[ranges.Default];
            InitializeComponent();
            MForm = main_form;
        }

        private void InitializeComponent()
        {
            string[] scale = { "Max", "3/4", "2/4", "1/4", "0", "-1/4", "-2/4", "-3/4", "Min" };

            this.textBox3 = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.Btn_SendStopMsg = new System.Windows.Forms.Button();
            this.Btn_SendCANMsg = new System.Windows.Forms.Button();
            this.Timer1 = new System.Windows.Forms.Timer();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.groupBox1 = new System.Windows.Forms.Panel();
            this.groupBox2 = new System.Windows.Forms.Panel();
            this.comboBox2 = new System.Windows.Forms.ComboBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBox3
            // 
            this.textBox3.Location = new System.Drawing.Point(205, 297);
            this.textBox3.Name = "textBox3";
            this.textBox3.Size = new System.Drawing.Size(33, 22);
            this.textBox3.TabIndex = 49;
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point(288, 297);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(95, 15);
            this.label9.Text = "Max 60(s) Time →";
            // 
            // textBox2
            // 
            this.textBox2.Location = new System.Drawing.Point(62, 301);
            this.textBox2.Multiline = true;
            this.textBox2.Name = "textBox2";
            this.textBox2.Size = new System.Drawing.Size(80, 18);
            this.textBox2.TabIndex = 46;
            this.textBox2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // Btn_SendStopMsg
            // 
            this.Btn_SendStopMsg.Location = new System.Drawing.Point(225, 51);
            this.Btn_SendStopMsg.Name = "Btn_SendStopMsg";
            this.Btn_SendStopMsg.Size = new System.Drawing.Size(129, 38);
            this.Btn_SendStopMsg.TabIndex = 45;
            this.Btn_SendStopMsg.Text = "Stop detect AI";
            this.Btn_SendStopMsg.Click += new System.EventHandler(this.Btn_SendStopMsg_Click);
            // 
            // Btn_SendCANMsg
            // 
            this.Btn_SendCANMsg.Location = new System.Drawing.Point(62, 51);
            this.Btn_SendCANMsg.Name = "Btn_SendCANMsg";
            this.Btn_SendCANMsg.Size = new System.Drawing.Size(129, 38);
            this.Btn_SendCANMsg.TabIndex = 41;
            this.Btn_SendCANMsg.Text = "Start detect AI";
            this.Btn_SendCANMsg.Click += new System.EventHandler(this.Btn_SendCANMsg_Click);
            // 
            // Timer1
            // 
            this.Timer1.Interval = 100;
            this.Timer1.Tick += new System.EventHandler(this.Timer1_Tick);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.White;
            this.pictureBox1.Location = new System.Drawing.Point(62, 104);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(328, 190);
            // 
            // comboBox1
            // 
            foreach (string text in ranges.Text)
            {
                this.comboBox1.Items.Add(text);
            }
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.Location = new System.Drawing.Point(6, 13);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(140, 20);
            this.comboBox1.TabIndex = 55;
            this.comboBox1.SelectedIndex = ranges.Default;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.comboBox1);
            this.groupBox1.Location = new System.Drawing.Point(42, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(154, 42);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.comboBox2);
            this.groupBox2.Location = new System.Drawing.Point(225, 3);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(95, 42);
            // 
            // comboBox2
            // 
            for (int i = 0; i < channels; i++)
            {
                this.comboBox2.Items.Add(i.ToString());
            }
            this.comboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox2.Location = new System.Drawing.Point(6, 13);
            this.comboBox2.Name = "comboBox2";
            this.comboBox2.Size = new System.Drawing.Size(80, 20);
            this.comboBox2.TabIndex = 0;
            this.comboBox2.SelectedIndex = 0;
            // 
            // label_Y0..label_Y8
            // 
            for (int i = 0; i < 9; i++)
            {
                this.label_Y[i] = new System.Windows.Forms.Label();
                this.label_Y[i].Location = new System.Drawing.Point(2, 104 + 22 * i);
                this.label_Y[i].Name = "label_Y" + i;
                this.label_Y[i].Size = new System.Drawing.Size(58, 15);
                this.label_Y[i].Text = scale[i];
                this.Controls.Add(this.label_Y[i]);
            }
            //
            // CAN2017
            //
            this.ClientSize = new System.Drawing.Size(402, 330);
            InitializeExtraControls();
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.textBox3);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.Btn_SendStopMsg);
            this.Controls.Add(this.Btn_SendCANMsg);
            this.Controls.Add(this.pictureBox1);
            this.Name = GetType().Name;
            this.Text = "Demo";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.CAN2017_Paint);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
            g = Graphics.FromImage(img);
            g.Clear(Color.White);
        }

        /// <summary>
        /// A derived page's own controls, added after the scale labels and before the input
        /// controls, so they come first in the tab order (CAN2026's analog outputs).
        /// </summary>
        protected virtual void InitializeExtraControls()
        {
        }

        private void Btn_SendCANMsg_Click(object sender, EventArgs e)
        {
            ushort Index;
            byte SubIndex;
            ushort TDLen;
            ushort RDLen;
            byte[] RData = new byte[100];
            byte[] TData = new byte[4];
            int mode = comboBox1.SelectedIndex;

            channel = comboBox2.SelectedIndex;
            v_max = ranges.Max[mode];
            v_min = ranges.Min[mode];
            unit = ranges.Unit[mode];

            // The range code goes to 0x2004, sub = channel + 1.
            Index = 0x2004;
            SubIndex = (byte)(channel + 1);
            TDLen = 1;
            TData[0] = ranges.Code[mode];
            MForm.API.SDOWriteData(MForm.API.NodeNo, Index, SubIndex, TDLen, TData, out RDLen, RData);
            // Spaces this SDO write 10 ms apart from the next one.
            Thread.Sleep(10);

            // Channels 0..3 come in TPDO2 (0x1801), 4..7 in TPDO3 (0x1802) and 8..9 in TPDO4
            // (0x1803). Its event timer (sub 5) = E8 03 = 1000 ms, so the module reports once a
            // second.
            Index = (ushort)(0x1801 + channel / 4);
            SubIndex = 0x05;
            TDLen = 2;
            TData[0] = 0xE8;
            TData[1] = 0x03;
            MForm.API.SDOWriteData(MForm.API.NodeNo, Index, SubIndex, TDLen, TData, out RDLen, RData);

            Draw_Background();
            pictureBox1.Refresh();
            // Restarts the trace, so the first point draws no line from a stale position.
            count = 0;
            VoltLast = 0;
            Timer1.Enabled = true;
        }

        private void Btn_SendStopMsg_Click(object sender, EventArgs e)
        {
            ushort TDLen = 2;
            ushort RDLen;
            byte[] RData = new byte[100];
            byte[] TData = new byte[4];

            // An event timer of 0 stops every TPDO the channels come in, whichever channel was
            // started.
            for (ushort Index = 0x1801; Index <= 0x1801 + (channels - 1) / 4; Index++)
            {
                MForm.API.SDOWriteData(MForm.API.NodeNo, Index, 0x05, TDLen, TData, out RDLen, RData);
            }
            Timer1.Enabled = false;
        }

        private void Draw_Background()
        {
            g.Clear(Color.White);
            p = new Pen(Color.Blue, 1);
            // Each scale label is a quarter of v_max further down.
            for (int i = 0; i < 9; i++)
            {
                label_Y[i].Text = ((double)v_max * (4 - i) / 4).ToString() + unit;
            }

            p.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            // The x axis at y=95 is the zero line, half of the 190 px bitmap height.
            g.DrawLine(p, 5, 95, 325, 95);
            g.DrawLine(p, 5, 5, 5, 185);

            p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
            g.DrawLine(p, 5, 5, 340, 5);
            g.DrawLine(p, 5, 27, 340, 27);
            g.DrawLine(p, 5, 50, 340, 50);
            g.DrawLine(p, 5, 72, 340, 72);
            g.DrawLine(p, 5, 117, 340, 117);
            g.DrawLine(p, 5, 140, 340, 140);
            g.DrawLine(p, 5, 162, 340, 162);
            g.DrawLine(p, 5, 185, 340, 185);
            p.Dispose();
        }

        private void Timer1_Tick(object sender, EventArgs e)
        {
            ushort CobID;
            ushort Ret;
            byte IsNew, DLen;
            byte[] Data = new byte[8];
            ushort NodeNo = ((NodeArray)MForm.AllTree.SelectedNode.Tag).NodeNo;
            Pen pp = new Pen(Color.Black, 3);

            // Channels 0..3 arrive on 0x280 + node, 4..7 on 0x380 + node and 8..9 on 0x480 + node.
            CobID = (ushort)(0x280 + 0x100 * (channel / 4) + NodeNo);
            Ret = MForm.API.GetPDOLastData(CobID, out IsNew, out DLen, Data);
            if (Ret == APIClass._00_CPM_NoError && IsNew != 0)
            {
                // Four channels per frame, each a signed little-endian 16-bit word; 32767 is the
                // full scale of the range.
                int k = 2 * (channel % 4);
                short Value = (short)(Data[k] | (Data[k + 1] << 8));
                float show = (float)Math.Round(Value * (double)v_max / 32767, 2);

                // After 60 samples the chart is wiped and restarts at the left.
                if (count == 60 || count == 0)
                {
                    count = 0;
                    Draw_Background();
                }
                // Clamps the value so the plotted point stays inside the scale.
                if (show > v_max)
                {
                    show = v_max;
                }
                if (show < v_min)
                {
                    show = v_min;
                }
                textBox2.Text = show.ToString() + unit;
                textBox3.Text = count.ToString() + "s";
                if (count != 0)
                {
                    g.DrawLine(pp, TOX(count - 1), TOY(VoltLast), TOX(count), TOY(show));
                }
                pictureBox1.Refresh();
                count++;
                VoltLast = show;
            }
            pp.Dispose();
        }

        /// <summary>
        /// Maps sample number 0..60 to pixels 5..width-5.
        /// </summary>
        private float TOX(float a1)
        {
            return 5 + (pictureBox1.Width - 10) / 60f * a1;
        }

        /// <summary>
        /// Maps +v_max to y=5, 0 to the centre and -v_max to height-5.
        /// </summary>
        private float TOY(float b1)
        {
            return pictureBox1.Height / 2 - ((pictureBox1.Height - 10) / 2) / v_max * b1;
        }

        private void CAN2017_Paint(object sender, PaintEventArgs e)
        {
            pictureBox1.Image = img;
        }
    }
}
