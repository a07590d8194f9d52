/*
 * Sets up one analog input channel of a CANopen node and plots its readings live on a tab page.
 * Start writes the chosen range code for the channel, sets the matching TPDO to send on a timer,
 * clears the plot and starts Timer1. Stop clears that TPDO timer and halts Timer1. Every 100 ms a
 * tick polls the last PDO for the channel's COB-ID. When a new frame has arrived, it decodes the
 * channel's signed word, scales it by v_max and draws one segment into the shared bitmap img.
 * Start must set v_max and v_min, and Draw_Background must set unit, before ticks run, because
 * scaling, clamping and labels read them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

namespace CPMUtility
{
    internal class CAN2018 : TabPage
    {
        CPMUtility MForm;
        Graphics g;
        Pen p;
        /// <summary>
        /// Off-screen plot, the same size as pictureBox1; g draws into it and CAN2018_Paint shows
        /// it in the picture box.
        /// </summary>
        Bitmap img = new Bitmap(328, 190);
        /// <summary>
        /// Number of samples plotted in the current sweep; it gives the x position in TOX and the
        /// seconds shown in textBox3, and wraps at 60.
        /// </summary>
        int count = 0;
        /// <summary>
        /// The 1-based channel of the last Start, whose TPDO Stop turns off.
        /// </summary>
        int StartCh = 1;
        /// <summary>
        /// Last plotted (clamped) value, where the next segment starts.
        /// </summary>
        float VoltLast;
        /// <summary>
        /// Full scale of the selected range: the plot spans -v_max..+v_max and readings are scaled
        /// by it, while v_min only clamps the lower end.
        /// </summary>
        float v_max = 10;
        float v_min = -10;
        string unit = "";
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
        Label label1;
        Label label2;
        Label label3;
        Label label4;
        Label label5;
        Label label6;
        Label label7;
        Label label8;
        Label label10;

        public CAN2018(CPMUtility main_form)
        {
            InitializeComponent();
            MForm = main_form;
        }

        private void InitializeComponent()
        {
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
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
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
            this.Btn_SendStopMsg.Text = "Stop detect AI ";
            this.Btn_SendStopMsg.Click += new System.EventHandler(Btn_SendStopMsg_Click);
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
            this.comboBox1.Items.Add("00h:-15 to + 15mV");
            this.comboBox1.Items.Add("01h:-50 to + 50mV");
            this.comboBox1.Items.Add("02h:-100 to+ 100mV");
            this.comboBox1.Items.Add("03h:-500 to +500mV");
            this.comboBox1.Items.Add("04h:-1 to +1V");
            this.comboBox1.Items.Add("05h:-2.5 to +2.5V");
            this.comboBox1.Items.Add("06h:-20 to +20mA");
            this.comboBox1.Items.Add("0Eh: J Type(℃)(default)");
            this.comboBox1.Items.Add("0Fh: K Type(℃)");
            this.comboBox1.Items.Add("10h: T Type(℃)");
            this.comboBox1.Items.Add("11h: E Type(℃)");
            this.comboBox1.Items.Add("12h: R Type(℃)");
            this.comboBox1.Items.Add("13h: S Type(℃)");
            this.comboBox1.Items.Add("14h: B Type(℃)");
            this.comboBox1.Items.Add("15h: N Type(℃)");
            this.comboBox1.Items.Add("16h: C Type(℃)");
            this.comboBox1.Location = new System.Drawing.Point(6, 13);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(140, 20);
            this.comboBox1.TabIndex = 55;
            this.comboBox1.SelectedIndex = 7;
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
            this.comboBox2.Items.Add("0");
            this.comboBox2.Items.Add("1");
            this.comboBox2.Items.Add("2");
            this.comboBox2.Items.Add("3");
            this.comboBox2.Items.Add("4");
            this.comboBox2.Items.Add("5");
            this.comboBox2.Items.Add("6");
            this.comboBox2.Items.Add("7");
            this.comboBox2.Location = new System.Drawing.Point(6, 13);
            this.comboBox2.Name = "comboBox2";
            this.comboBox2.Size = new System.Drawing.Size(80, 20);
            this.comboBox2.TabIndex = 0;
            this.comboBox2.SelectedIndex = 0;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 104);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(30, 15);
            this.label1.Text = "Max";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(12, 126);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(30, 15);
            this.label2.Text = "3/4";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(12, 148);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(30, 15);
            this.label3.Text = "2/4";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(12, 170);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(30, 15);
            this.label4.Text = "1/4";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(12, 192);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(30, 15);
            this.label5.Text = "0";
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(12, 214);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(30, 15);
            this.label6.Text = "-1/4";
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(12, 236);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(30, 15);
            this.label7.Text = "-2/4";
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(12, 258);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(30, 15);
            this.label8.Text = "-3/4";
            // 
            // label10
            // 
            this.label10.Location = new System.Drawing.Point(12, 280);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(30, 15);
            this.label10.Text = "Min";
            //
            // CAN2018
            //
            this.ClientSize = new System.Drawing.Size(402, 330);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.textBox3);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.Btn_SendStopMsg);
            this.Controls.Add(this.Btn_SendCANMsg);
            this.Controls.Add(this.pictureBox1);
            this.Name = "CAN2018";
            this.Text = "Demo";
            this.Paint += new System.Windows.Forms.PaintEventHandler(CAN2018_Paint);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
            g = Graphics.FromImage(img);
            g.Clear(Color.White);
        }

        private void Btn_SendCANMsg_Click(object sender, EventArgs e)
        {
            ushort Index;
            byte SubIndex;
            ushort TDLen;
            ushort DataLen;
            byte[] DataBuf = new byte[100];
            byte[] ByteArray = new byte[4];
            int mode = comboBox1.SelectedIndex;
            int Ch = comboBox2.SelectedIndex + 1;
            StartCh = Ch;
            //*****************************计算通道量程***********************************//
            g.Dispose();
            // g is rebuilt on the same bitmap and cleared, so the old trace is gone before the new
            // range is drawn.
            g = Graphics.FromImage(img);
            g.Clear(Color.White);
            // Maps the combo index to the range code in the item's prefix (index 7 gives 0x0E, the
            // J type default) and sets the span used to scale and clamp readings.
            switch (mode)
            {
                case 0: { ByteArray[0] = 0x00; v_max = 15; v_min = -15; break; }
                case 1: { ByteArray[0] = 0x01; v_max = 50; v_min = -50; break; }
                case 2: { ByteArray[0] = 0x02; v_max = 100; v_min = -100; break; }
                case 3: { ByteArray[0] = 0x03; v_max = 500; v_min = -500; break; }
                case 4: { ByteArray[0] = 0x04; v_max = 1; v_min = -1; break; }
                case 5: { ByteArray[0] = 0x05; v_max = 2.5f; v_min = -2.5f; break; }
                case 6: { ByteArray[0] = 0x06; v_max = 20; v_min = -20; break; }
                case 7: { ByteArray[0] = 0x0e; v_max = 500; v_min = -500; break; }
                case 8: { ByteArray[0] = 0x0f; v_max = 1200; v_min = -210; break; }
                case 9: { ByteArray[0] = 0x10; v_max = 1372; v_min = -270; break; }
                case 10: { ByteArray[0] = 0x11; v_max = 1000; v_min = -270; break; }
                case 11: { ByteArray[0] = 0x12; v_max = 1765; v_min = -50; break; }
                case 12: { ByteArray[0] = 0x13; v_max = 1765; v_min = -50; break; }
                case 13: { ByteArray[0] = 0x14; v_max = 1820; v_min = 0; break; }
                case 14: { ByteArray[0] = 0x15; v_max = 1300; v_min = -270; break; }
                case 15: { ByteArray[0] = 0x16; v_max = 2320; v_min = 0; break; }
            }
            //***********************************配置中定义值**************************************//
            Index = 0x2004;
            SubIndex = (byte)Ch; TDLen = 1;
            ByteArray[1] = 0;
            ByteArray[2] = 0;
            ByteArray[3] = 0;
            // Writes one byte, the range code, to object 0x2004 at subindex Ch (1..8), so each
            // channel has its own range entry.
            MForm.API.SDOWriteData(MForm.API.NodeNo, Index, SubIndex, TDLen, ByteArray, out DataLen, DataBuf);
            Thread.Sleep(10);
            //***********************************发送AI通道指令*************************************//
            if (Ch < 5)
            {
                Index = 0x1801;
            }
            else if ((Ch >= 5) && (Ch < 9))
            {
                Index = 0x1802;
            }
            else
            {
                Index = 0x1803;
            }
            // In CANopen, subindex 5 of a TPDO communication object is its event timer; the bytes
            // 0xE8, 0x03 are 1000 little-endian.
            SubIndex = 0x05; TDLen = 2;
            ByteArray[0] = 0xe8;
            ByteArray[1] = 0x03;
            ByteArray[2] = 0;
            ByteArray[3] = 0;
            MForm.API.SDOWriteData(MForm.API.NodeNo, Index, SubIndex, TDLen, ByteArray, out DataLen, DataBuf);
            //***********************************绘图******************************************//

            g.Clear(Color.White);
            Draw_Background();
            // Resetting count makes the next tick redraw the background and start a fresh sweep
            // with no line from an old point.
            count = 0;
            VoltLast = 0;

            // The timer polls every 100 ms, but a point is drawn only when a new frame has
            // arrived, so count steps once per received frame.
            Timer1.Interval = 100;
            Timer1.Enabled = true;
            
        }
        private void Btn_SendStopMsg_Click(object sender, EventArgs e)
        {
            ushort Index;
            byte SubIndex;
            ushort TDLen;
            ushort DataLen;
            byte[] DataBuf = new byte[100];
            byte[] ByteArray = new byte[4];
            // The channel started, even when the combo has moved on since.
            int Ch = StartCh;
            // Same channel split as Start; writing 0 to subindex 5 stops the timed sending.
            if (Ch < 5)
            {
                Index = 0x1801;
            }
            else
            {
                Index = 0x1802;
            }
            SubIndex = 0x05; TDLen = 2;
            ByteArray[0] = 0x00;
            ByteArray[1] = 0;
            ByteArray[2] = 0;
            ByteArray[3] = 0;
            MForm.API.SDOWriteData(MForm.API.NodeNo, Index, SubIndex, TDLen, ByteArray, out DataLen, DataBuf);
            Timer1.Enabled = false;
        }
        //***********************设置背景*********************//
        private void Draw_Background()
        {
            g.Clear(Color.White);
            p = new Pen(Color.Blue, 1);
            // Labels are quarters of v_max: v_max 2.5 gives 2.5, 1.875, 1.25, 0.625, 0 and so on
            // down to -2.5. They are symmetric even where v_min differs.
            double DD = v_max / 4;
            int mode = comboBox1.SelectedIndex;
            // unit stays in the field because Timer1_Tick also appends it to the reading.
            switch (mode)
            {
                case 0: unit = " mV"; break;
                case 1: unit = " mV"; break;
                case 2: unit = " mV"; break;
                case 3: unit = " mV"; break;
                case 4: unit = " V"; break;
                case 5: unit = " V"; break;
                case 6: unit = " mA"; break;
                case 7: unit = " ℃"; break;
                case 8: unit = " ℃"; break;
                case 9: unit = " ℃"; break;
                case 10: unit = " ℃"; break;
                case 11: unit = " ℃"; break;
                case 12: unit = " ℃"; break;
                case 13: unit = " ℃"; break;
                case 14: unit = " ℃"; break;
                case 15: unit = " ℃"; break;
            }
            label1.Text = v_max.ToString() + unit;
            label2.Text = (DD * 3).ToString() + unit;
            label3.Text = (DD * 2).ToString() + unit;
            label4.Text = DD.ToString() + unit;
            label5.Text = 0 + unit;
            label6.Text = (-DD).ToString() + unit;
            label7.Text = (-DD * 2).ToString() + unit;
            label8.Text = (-DD * 3).ToString() + unit;
            label10.Text = (-v_max).ToString() + unit; 

            p.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            // Rows 5, 95 and 185 are where TOY places +v_max, 0 and -v_max in the 190-high box;
            // the dashed lines in between mark the quarters.
            g.DrawLine(p, 5, 95, 325, 95);    // x axis

            g.DrawLine(p, 5, 95, 5, 5);         // y axis
            g.DrawLine(p, 5, 95, 5, 185);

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
            ushort Node;
            byte Len,IsNew;
            byte[] DataBlockBuffer = new byte[8];
            // The node comes from the tree selection's NodeArray tag, while Start and Stop write
            // to MForm.API.NodeNo.
            Node = ((NodeArray)MForm.AllTree.SelectedNode.Tag).NodeNo;
            int ChIndex = comboBox2.SelectedIndex;
            int Value=0;
            double Result_Val = 0;
            float show = 0;
            int Ch = ChIndex + 1;

            g.Dispose();
            g = Graphics.FromImage(img);
            Pen pp = new Pen(Color.Black, 3);
            // 0x280+node carries channels 1–4 and 0x380+node carries channels 5–8, with four
            // channels in each frame.
            if (Ch < 5)
            {
                CobID = (ushort)(0x280 + Node);
            }
            else
            {
                CobID = (ushort)(0x380 + Node);
            }

            Ret = MForm.API.GetPDOLastData(CobID, out IsNew, out Len, DataBlockBuffer);
            // If the call fails or the frame is not new, nothing is drawn or counted.
            if (Ret == APIClass._00_CPM_NoError && IsNew != 0)
            {
                // Each frame carries four channels as little-endian 16-bit words. The channel's
                // word starts at byte 2*(ChIndex%4).
                switch (ChIndex)
                {
                    case 0: Value = DataBlockBuffer[1] * 256 + DataBlockBuffer[0]; break;
                    case 1: Value = DataBlockBuffer[3] * 256 + DataBlockBuffer[2]; break;
                    case 2: Value = DataBlockBuffer[5] * 256 + DataBlockBuffer[4]; break;
                    case 3: Value = DataBlockBuffer[7] * 256 + DataBlockBuffer[6]; break;
                    case 4: Value = DataBlockBuffer[1] * 256 + DataBlockBuffer[0]; break;
                    case 5: Value = DataBlockBuffer[3] * 256 + DataBlockBuffer[2]; break;
                    case 6: Value = DataBlockBuffer[5] * 256 + DataBlockBuffer[4]; break;
                    case 7: Value = DataBlockBuffer[7] * 256 + DataBlockBuffer[6]; break;
                }

                // Sign-extends the 16-bit word: 0xFFF6 (65526) becomes -(65536-65526) = -10.
                if (Value >= 0x8000)
                {
                    Value = 65536 - Value;
                    Value = -Value;
                }
                
                // Scales the word so that ±32767 maps to about ±v_max; with v_max 500,
                // 32767*1000/65535 ≈ 499.99.
                Result_Val = (double)(Value * v_max * 2) / 0xffff;
                show = (float)Math.Round(Result_Val, 2);
                // After 60 samples the sweep starts over: the background is redrawn, this sample
                // draws no line, and the next one starts at x=5.
                if (count == 0x3c || count == 0)
                {
                    count = 0;
                    Draw_Background();
                }
                // Clamping after rounding keeps the point inside the span; textBox2 shows the
                // clamped value.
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
                // The first point of a sweep has nothing before it, so segments are drawn only
                // from the second point, starting at (count-1, VoltLast).
                if (count != 0)
                {
                    g.DrawLine(pp, (int)(TOX((count - 1))), (int)(TOY(VoltLast)), (int)(TOX(count)), (int)(TOY(show)));
                    pictureBox1.Refresh();
                }
              
                pictureBox1.Refresh();
                count++;
                VoltLast = show;
            }
            pp.Dispose();
        }
        private float TOX(float a1)
        {
            // Maps a sample index to x: 60 samples span the width less 5 px on each side. For
            // width 328, a1 = 60 gives 5 + 5.3*60 = 323.
            return 5 + (pictureBox1.Width - 10) / 60f * a1;
        }
        private float TOY(float b1)
        {
            // Maps a value to y with 0 in the middle: for height 190 this is 95 - 90/v_max*b1, so
            // +v_max lands at row 5 and -v_max at row 185.
            return pictureBox1.Height / 2 - ((pictureBox1.Height - 10) / 2) / v_max * b1;
        }

        private void CAN2018_Paint(object sender, PaintEventArgs e)
        {
            // Points pictureBox1 at img so that the Refresh calls in Timer1_Tick show what g drew.
            pictureBox1.Image = img;
        }
    }
}
