/*
 * Provides a tab page that configures one channel of an RTD input module through SDO writes and
 * plots that channel's temperature from the latest PDO data. Start writes the sensor type code,
 * sets the t_max/t_min range, draws the grid and starts Timer1. Each tick then reads the channel's
 * PDO, scales the raw word to °C and draws one segment into the bitmap img, which pictureBox1
 * displays. The range fields, channel_index, count and the Graphics g over img are shared by all
 * handlers, so the scale seen by a tick is whatever Start or the last type change set. Interrupt
 * send writes trigger mode and limit objects, converting °C values with the same t_max.
 */
using System;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;


namespace CPMUtility
{
    /// <summary>
    /// Hosted by the CPMUtility form given to the constructor. That form's API object performs
    /// every SDO write and PDO read here, and its tree selection supplies the node number for PDO
    /// reads.
    /// </summary>
    class CAN2015 : System.Windows.Forms.TabPage
    {
        private CPMUtility MForm;

        /// <summary>
        /// count is the x step of the next point in the current sweep, from 0 to 59. t_max sets
        /// both the plot scale and the limit scaling, while t_min only clamps readings and
        /// validates input. The defaults match list entry 0.
        /// </summary>
        private int count = 0, t_max = 100, t_min = -100;
        /// <summary>
        /// Temperature of the previous plotted point, used as the start of the next line segment.
        /// </summary>
        private float TempLast;
        /// <summary>
        /// Channel 0 to 7, copied from comboBox1 only when Start or a type change runs, so changing
        /// comboBox1 alone does not change what Timer1_Tick reads.
        /// </summary>
        private int channel_index;

        /// <summary>
        /// Draws into img, not onto the screen. It is recreated on each tick and on each type
        /// change.
        /// </summary>
        private System.Drawing.Graphics g;
        private System.Drawing.Pen p;
        /// <summary>
        /// Same size as pictureBox1, so TOX/TOY coordinates and the grid in Draw_Background map one
        /// to one onto the displayed image.
        /// </summary>
        private System.Drawing.Bitmap img = new System.Drawing.Bitmap(340, 250);

        private System.Windows.Forms.Timer Timer1;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Panel groupBox2;
        private System.Windows.Forms.ComboBox rtd_type;
        private System.Windows.Forms.Button Btn_SendStopMsg;
        private System.Windows.Forms.TextBox textBox3;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.Button Btn_SendCANMsg;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Panel groupBox1;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.TextBox Upper_Textbox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel groupBox3;
        private System.Windows.Forms.TextBox Lower_Textbox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox Delta_Textbox;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox comboBox2;
        private System.Windows.Forms.Button Interrupt_send; 

        public CAN2015(CPMUtility main_form)
        {
            InitializeComponent();
            MForm = main_form;
        }
        /// <summary>
        /// rtd_type's handler is attached only after its SelectedIndex is set to 0, so it does not
        /// fire here, before g is created at the end or MForm is assigned by the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label21 = new System.Windows.Forms.Label();
            this.label20 = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.label18 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            groupBox2 = new System.Windows.Forms.Panel();
            rtd_type = new System.Windows.Forms.ComboBox();
            this.Btn_SendStopMsg = new System.Windows.Forms.Button();
            this.textBox3 = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.Btn_SendCANMsg = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.Timer1 = new System.Windows.Forms.Timer();
            groupBox1 = new System.Windows.Forms.Panel();
            comboBox1 = new System.Windows.Forms.ComboBox();
            this.Upper_Textbox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            groupBox3 = new System.Windows.Forms.Panel();
            Interrupt_send = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            comboBox2 = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.Delta_Textbox = new System.Windows.Forms.TextBox();
            this.Lower_Textbox = new System.Windows.Forms.TextBox();
            groupBox1.SuspendLayout();
            groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // label21
            // 
            this.label21.Location = new System.Drawing.Point(223, 310);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(34, 20);
            this.label21.Text = "time";
            // 
            // label20
            // 
            this.label20.Location = new System.Drawing.Point(8, 6);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(88, 18);
            this.label20.Text = "temperature";
            // 
            // label19
            // 
            this.label19.Location = new System.Drawing.Point(6, 291);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(50, 23);
            this.label19.Text = "Min";
            // 
            // label18
            // 
            this.label18.Location = new System.Drawing.Point(6, 261);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(50, 15);
            this.label18.Text = "-3/4";
            // 
            // label17
            // 
            this.label17.Location = new System.Drawing.Point(6, 231);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(50, 15);
            this.label17.Text = "-2/4";
            // 
            // label16
            // 
            this.label16.Location = new System.Drawing.Point(6, 201);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(50, 25);
            this.label16.Text = "-1/4";
            // 
            // label15
            // 
            this.label15.Location = new System.Drawing.Point(6, 171);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(50, 30);
            this.label15.Text = "0";
            // 
            // label14
            // 
            this.label14.Location = new System.Drawing.Point(6, 141);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(50, 30);
            this.label14.Text = "1/4";
            // 
            // label13
            // 
            this.label13.Location = new System.Drawing.Point(6, 111);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(50, 30);
            this.label13.Text = "2/4";
            // 
            // label12
            // 
            this.label12.Location = new System.Drawing.Point(6, 81);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(50, 30);
            this.label12.Text = "3/4";
            // 
            // groupBox2
            // 
            groupBox2.Location = new System.Drawing.Point(103, 7);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new System.Drawing.Size(191, 39);
            // 
            // rtd_type
            // 
            this.rtd_type.Items.Add("20(Default) => Pt 100, a=0.00385,攝氏-100 ~ 100度 ");//20
            this.rtd_type.Items.Add("21\t=>  Pt 100, a=0.00385,攝氏0 ~ 100度");//21
            this.rtd_type.Items.Add("22\t=>  Pt 100, a=0.00385,攝氏0 ~ 200度\t");//22
            this.rtd_type.Items.Add("23\t=>  Pt 100, a=0.00385,攝氏0 ~ 600度");//23
            this.rtd_type.Items.Add("24\t=>  Pt 100, a=0.003916,攝氏-100 ~ 100度\t");//24
            this.rtd_type.Items.Add("25\t=>  Pt 100, a=0.003916,攝氏0 ~ 100度");//25
            this.rtd_type.Items.Add("26\t=>  Pt 100, a=0.003916,攝氏0 ~ 200度");//26
            this.rtd_type.Items.Add("27\t=>  Pt 100, a=0.003916,攝氏0 ~ 600度\t");//27
            this.rtd_type.Items.Add("28\t=>  Nickel 120,攝氏-80 ~ 100度\t");//28
            this.rtd_type.Items.Add("29\t=>  Nickel 120, 攝氏0 ~ 100度\t");//29
            this.rtd_type.Items.Add("2A\t=>  Pt 1000, a=0.00385,攝氏-200 ~ 600度\t");//2A
            this.rtd_type.Items.Add("2B\t=>  Cu 100, a=0.00421,攝氏-20 ~ 150度\t");//2B
            this.rtd_type.Items.Add("2C\t=>  Cu 100, a=0.00421,攝氏0 ~ 200度\t");//2C
            this.rtd_type.Items.Add("2D\t=>  Cu 1000, a=0.00421,攝氏-20 ~ 150度");//2D
            this.rtd_type.Items.Add("2E\t=>  Pt 100, a=0.00385,攝氏-200 ~ 200度");//2E
            this.rtd_type.Items.Add("2F\t=>  Pt 100, a=0.003916,攝氏-200 ~ 200度");//2F
            this.rtd_type.Items.Add("80\t=>  Pt 100, a=0.00385,攝氏-200 ~ 600度\t");//80
            this.rtd_type.Items.Add("81\t=>  Pt 100, a=0.003916,攝氏-200 ~ 600度");//81
            this.rtd_type.Location = new System.Drawing.Point(122, 22);
            this.rtd_type.Name = "rtd_type";
            this.rtd_type.Size = new System.Drawing.Size(174, 23);
            this.rtd_type.TabIndex = 80;
            this.rtd_type.SelectedIndex = 0;
            this.rtd_type.SelectedIndexChanged += new EventHandler(rtd_type_SelectedIndexChanged);
            // 
            // Btn_SendStopMsg
            // 
            this.Btn_SendStopMsg.Location = new System.Drawing.Point(137, 307);
            this.Btn_SendStopMsg.Name = "Btn_SendStopMsg";
            this.Btn_SendStopMsg.Size = new System.Drawing.Size(80, 22);
            this.Btn_SendStopMsg.TabIndex = 96;
            this.Btn_SendStopMsg.Text = "Stop Detect";
            this.Btn_SendStopMsg.Click += new System.EventHandler(this.Btn_SendStopMsg_Click);
            // 
            // textBox3
            // 
            this.textBox3.Location = new System.Drawing.Point(263, 307);
            this.textBox3.Name = "textBox3";
            this.textBox3.ReadOnly = true;
            this.textBox3.Size = new System.Drawing.Size(33, 23);
            this.textBox3.TabIndex = 100;
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point(302, 307);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(111, 23);
            this.label9.Text = "Max 60(s) Time →";
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(6, 51);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(50, 22);
            this.label8.Text = "Max";
            // 
            // textBox2
            // 
            this.textBox2.Location = new System.Drawing.Point(8, 27);
            this.textBox2.Multiline = true;
            this.textBox2.Name = "textBox2";
            this.textBox2.ReadOnly = true;
            this.textBox2.Size = new System.Drawing.Size(88, 18);
            this.textBox2.TabIndex = 97;
            this.textBox2.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // Btn_SendCANMsg
            // 
            this.Btn_SendCANMsg.Location = new System.Drawing.Point(52, 307);
            this.Btn_SendCANMsg.Name = "Btn_SendCANMsg";
            this.Btn_SendCANMsg.Size = new System.Drawing.Size(80, 22);
            this.Btn_SendCANMsg.TabIndex = 93;
            this.Btn_SendCANMsg.Text = "Start  Detect";
            this.Btn_SendCANMsg.Click += new System.EventHandler(this.Btn_SendCANMsg_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.White;
            this.pictureBox1.Location = new System.Drawing.Point(49, 51);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(340, 250);
            // 
            // Timer1
            // 
            this.Timer1.Tick += new System.EventHandler(this.Timer1_Tick);
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(comboBox1);
            groupBox1.Location = new System.Drawing.Point(300, 6);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(97, 39);
            // 
            // comboBox1
            // 
            comboBox1.Items.Add("0");
            comboBox1.Items.Add("1");
            comboBox1.Items.Add("2");
            comboBox1.Items.Add("3");
            comboBox1.Items.Add("4");
            comboBox1.Items.Add("5");
            comboBox1.Items.Add("6");
            comboBox1.Items.Add("7");
            comboBox1.Location = new System.Drawing.Point(6, 14);
            comboBox1.Name = "comboBox1";
            comboBox1.Size = new System.Drawing.Size(83, 23);
            comboBox1.TabIndex = 0;
            comboBox1.SelectedIndex=0;
            // 
            // Upper_Textbox
            // 
            this.Upper_Textbox.Location = new System.Drawing.Point(9, 95);
            this.Upper_Textbox.Name = "Upper_Textbox";
            this.Upper_Textbox.Size = new System.Drawing.Size(69, 23);
            this.Upper_Textbox.TabIndex = 114;
            this.Upper_Textbox.Text = "100";
            // 
            //label1 
            // 
            this.label1.BackColor = System.Drawing.Color.FromArgb(192, 255, 255);
            this.label1.Location = new System.Drawing.Point(6, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(304, 15);
            this.label1.Text = "When RTD input reach the interrupt limit, it will send a PDO message.";
            // 
            // groupBox3
            // 
            groupBox3.Controls.Add(Interrupt_send);
            groupBox3.Controls.Add(this.label5);
            groupBox3.Controls.Add(comboBox2);
            groupBox3.Controls.Add(this.label4);
            groupBox3.Controls.Add(this.label3);
            groupBox3.Controls.Add(this.label2);
            groupBox3.Controls.Add(this.Delta_Textbox);
            groupBox3.Controls.Add(this.Lower_Textbox);
            groupBox3.Controls.Add(this.Upper_Textbox);
            groupBox3.Controls.Add(this.label1);
            groupBox3.Location = new System.Drawing.Point(12, 335);
            groupBox3.Name = "groupBox3";
            groupBox3.Size = new System.Drawing.Size(350, 134);
            // 
            // Interrupt_send
            // 
            Interrupt_send.Location = new System.Drawing.Point(179, 53);
            Interrupt_send.Name = "Interrupt_send";
            Interrupt_send.Size = new System.Drawing.Size(75, 23);
            Interrupt_send.TabIndex = 123;
            Interrupt_send.Text = "Send";
            Interrupt_send.Click += new System.EventHandler(Interrupt_send_Click);
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(7, 38);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(80, 15);
            this.label5.Text = "Interrupt trigger";
            // 
            // comboBox2
            // 
            comboBox2.Items.Add("0: Upper limit");
            comboBox2.Items.Add("1: Lower limit");
            comboBox2.Items.Add("2: Delta");
            comboBox2.Items.Add("7: Not use");
            comboBox2.Location = new System.Drawing.Point(9, 55);
            comboBox2.Name = "comboBox2";
            comboBox2.Size = new System.Drawing.Size(112, 23);
            comboBox2.TabIndex = 121;
            comboBox2.SelectedIndex = 0;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(189, 80);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(35, 15);
            this.label4.Text = "Delta";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(96, 80);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(63, 15);
            this.label3.Text = "Lower Limit";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(7, 80);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(62, 15);
            this.label2.Text = "Upper Limit";
            // 
            // Delta_Textbox
            // 
            this.Delta_Textbox.Location = new System.Drawing.Point(185, 95);
            this.Delta_Textbox.Name = "Delta_Textbox";
            this.Delta_Textbox.Size = new System.Drawing.Size(69, 23);
            this.Delta_Textbox.TabIndex = 117;
            this.Delta_Textbox.Text = "200";
            // 
            // Lower_Textbox
            // 
            this.Lower_Textbox.Location = new System.Drawing.Point(98, 95);
            this.Lower_Textbox.Name = "Lower_Textbox";
            this.Lower_Textbox.Size = new System.Drawing.Size(69, 23);
            this.Lower_Textbox.TabIndex = 116;
            this.Lower_Textbox.Text = "-100";
            // 
            // CAN2015
            // 
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(402, 330);
            this.Controls.Add(groupBox3);
            this.Controls.Add(groupBox1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.label21);
            this.Controls.Add(this.label20);
            this.Controls.Add(this.label19);
            this.Controls.Add(this.label18);
            this.Controls.Add(this.label17);
            this.Controls.Add(this.label16);
            this.Controls.Add(this.label15);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.Btn_SendStopMsg);
            this.Controls.Add(this.textBox3);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.Btn_SendCANMsg);
            this.Controls.Add(this.rtd_type);
            this.Name = "CAN2015";
            this.Text = "Demo";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.CAN2015_Paint);
           
            groupBox1.ResumeLayout(false);
            groupBox2.ResumeLayout(false);
            groupBox3.ResumeLayout(false);
            this.ResumeLayout(false);
            g = System.Drawing.Graphics.FromImage(img);
            g.Clear(System.Drawing.Color.White);
        }


        private void Btn_SendCANMsg_Click(object sender, EventArgs e)
        {
            UInt16 Index;
            byte SubIndex;
            UInt16 ActualLen, ParaLen;
            // The value returned by SDOWriteData is not read, so every later step runs whatever
            // each write returns.
            byte[] ReturnData = new byte[100];
            byte[] pPara = new byte[4];
            int rtd_type_index;
            // 32 is 0x20, the code for list entry 0.
            int temp_type = 32;

            rtd_type_index = rtd_type.SelectedIndex;
            channel_index = comboBox1.SelectedIndex;

            // The code equals the hex prefix of each list entry: index 10 gives 32 + 10 = 42 =
            // 0x2A, and entries 16 and 17 jump to 0x80 and 0x81.
            if (rtd_type_index <= 15)
            {
                temp_type = temp_type + rtd_type_index;
            }
            else if (rtd_type_index == 16)
            {
                temp_type = 128;
            }
            else if (rtd_type_index == 17)
            {
                temp_type = 129;
            }

            //Set temperature type
            Index = 0x2004;
            // Channel 0 is subindex 1 and channel 7 is subindex 8.
            SubIndex = (byte)(channel_index + 1);
            ParaLen = 1;
            pPara[0] = (byte)temp_type;
            pPara[1] = 0x00;
            pPara[2] = 0;
            pPara[3] = 0;
            MForm.API.SDOWriteData(MForm.API.NodeNo, Index, SubIndex, ParaLen, pPara, out ActualLen, ReturnData);

            //Set Max and Min
            switch (rtd_type_index)
            {
                // Entries with an asymmetric span, such as 0 to 600, still plot symmetrically
                // about zero. This is because TOY and the axis labels use only t_max.
                case 0: //Pt-100=> 攝氏-100-100度
                    t_max = 100;
                    t_min = -100;
                    break;
                case 1: //Pt-100=> 攝氏0-100度
                    t_max = 100;
                    t_min = 0;
                    break;
                case 2: //Pt-100=> 攝氏0-200度
                    t_max = 200;
                    t_min = 0;
                    break;
                case 3: //Pt-100=> 攝氏0-600度
                    t_max = 600;
                    t_min = 0;
                    break;
                case 4: //Pt-100=> 攝氏-100-100度
                    t_max = 100;
                    t_min = -100;
                    break;
                case 5: //Pt-100=> 攝氏0-100度
                    t_max = 100;
                    t_min = 0;
                    break;
                case 6: //Pt-100=> 攝氏0-200度
                    t_max = 200;
                    t_min = 0;
                    break;
                case 7: //Pt-100=> 攝氏0-600度
                    t_max = 600;
                    t_min = 0;
                    break;
                case 8: //Nickel 120 恆溫控制 => 攝氏-80-100度
                    t_max = 100;
                    t_min = -80;
                    break;
                case 9: //Nickel 120 恆溫控制 => 攝氏0-100度
                    t_max = 100;
                    t_min = 0;
                    break;
                case 10: //Pt-1000=> 攝氏-200-600度
                    t_max = 600;
                    t_min = -200;
                    break;
                case 11: //Cu-100 => 攝氏-20-150度
                    t_max = 150;
                    t_min = -20;
                    break;
                case 12: //Cu-100 => 攝氏0-200度
                    t_max = 200;
                    t_min = 0;
                    break;
                case 13: //Cu-1000 => 攝氏-20-150度
                    t_max = 150;
                    t_min = -20;
                    break;
                case 14: //Pt-100=> 攝氏-200-200度
                    t_max = 200;
                    t_min = -200;
                    break;
                case 15: //Pt-100=> 攝氏-200-200度
                    t_max = 200;
                    t_min = -200;
                    break;
                case 16://Pt_100_200_600_0.00385
                    t_max = 600;
                    t_min = -200;
                    break;
                case 17://Pt_100_200_600_0.003916
                    t_max = 600;
                    t_min = -200;
                    break;
            }

            // Runs after the range switch so that the axis labels use the new t_max.
            Draw_Background();

            // Channels 0–3 use 0x1801 and channels 4–7 use 0x1802, matching the COB-IDs 0x280+node
            // and 0x380+node read in Timer1_Tick. In CANopen, subindex 5 of a TPDO communication
            // record is the event timer in ms, and bytes E8 03 are 1000 little-endian.
            if (channel_index < 4)
            {
                Index = 0x1801;
                SubIndex = 0x05;
                ParaLen = 2;
                pPara[0] = 0xE8;
                pPara[1] = 0x03;
                pPara[2] = 0;
                pPara[3] = 0;
                MForm.API.SDOWriteData(MForm.API.NodeNo, Index, SubIndex, ParaLen, pPara, out ActualLen, ReturnData);
            }

            if (channel_index >= 4)
            {
                Index = 0x1802;
                SubIndex = 0x05;
                ParaLen = 2;
                pPara[0] = 0xE8;
                pPara[1] = 0x03;
                pPara[2] = 0;
                pPara[3] = 0;
                MForm.API.SDOWriteData(MForm.API.NodeNo, Index, SubIndex, ParaLen, pPara, out ActualLen, ReturnData);
            }

            // Resetting count makes the first new reading redraw the grid and start at the left
            // edge without drawing a line.
            count = 0;
            // Ticks poll every 155 ms, but count advances only when new PDO data arrives. The
            // 60-step sweep therefore follows the device's send rate, not this interval.
            Timer1.Interval = 155;
            this.Timer1.Enabled = true;
        }
        /// <summary>
        /// Writes 0 to subindex 5 of both 0x1801 and 0x1802, whichever channel was started, then
        /// stops polling. The plot and the last reading stay on screen.
        /// </summary>
        private void Btn_SendStopMsg_Click(object sender, EventArgs e)
        {
            UInt16 Index;
            byte SubIndex;
            UInt16 ActualLen, ParaLen;
            byte[] ReturnData = new byte[100];
            byte[] pPara = new byte[4];
            Index = 0x1801;
            SubIndex = 0x05;
            ParaLen = 2;
            pPara[0] = 0x00;
            pPara[1] = 0x00;
            pPara[2] = 0;
            pPara[3] = 0;
            MForm.API.SDOWriteData(MForm.API.NodeNo, Index, SubIndex, ParaLen, pPara, out ActualLen, ReturnData);

            Index = 0x1802;
            SubIndex = 0x05;
            ParaLen = 2;
            pPara[0] = 0x00;
            pPara[1] = 0x00;
            pPara[2] = 0;
            pPara[3] = 0;
            MForm.API.SDOWriteData(MForm.API.NodeNo, Index, SubIndex, ParaLen, pPara, out ActualLen, ReturnData);

            this.Timer1.Enabled = false;
        }
		/// <summary>
		/// Polls the last PDO frame for the channel and, when a new frame arrived, converts one
		/// 16-bit word to °C. It updates the readouts and draws one segment from the previous
		/// point.
		/// </summary>
		private void Timer1_Tick(object sender, System.EventArgs e)
        {
            UInt16 Status, CobID;
            byte IsNew, DataLength;
            byte[] RecByte = new byte[8];
            UInt16 nodeNo;
            // The node number comes from the selected tree node's Tag, while the SDO writes use
            // MForm.API.NodeNo.
            nodeNo = ((NodeArray)MForm.AllTree.SelectedNode.Tag).NodeNo;
            Double dat1 = 0;
            float temp = 0;
            int data = 0;
            // g is rebuilt over img on each tick and disposed before the new one is created.
            g.Dispose();
            g = System.Drawing.Graphics.FromImage(img);
            Pen black_p = new System.Drawing.Pen(System.Drawing.Color.Black, 3);
            // Channels 0–3 arrive in the 0x280+node frame and channels 4–7 in the 0x380+node
            // frame; for example, node 5 channel 6 reads COB-ID 0x385.
            if (channel_index < 4){
                CobID = (UInt16)(0x280 + nodeNo);
            }
            else{
                CobID = (UInt16)(0x380 + nodeNo);
            }
            Status = MForm.API.GetPDOLastData(CobID, out IsNew, out DataLength, RecByte);

            // When there is an error or no new frame, nothing is drawn and count does not move.
            if (Status == APIClass._00_CPM_NoError && IsNew != 0)
            {
                // Both frames use the same layout: channel n (mod 4) is the word at bytes 2n and
                // 2n+1, low byte first. Channel 5, for example, reads RecByte[3]*256 + RecByte[2].
                switch (channel_index)
                {
                    case 0:
                        data = RecByte[1] * 256 + RecByte[0];
                        break;
                    case 1:
                        data = RecByte[3] * 256 + RecByte[2];
                        break;
                    case 2:
                        data = RecByte[5] * 256 + RecByte[4];
                        break;
                    case 3:
                        data = RecByte[7] * 256 + RecByte[6];
                        break;
                    case 4:
                        data = RecByte[1] * 256 + RecByte[0];
                        break;
                    case 5:
                        data = RecByte[3] * 256 + RecByte[2];
                        break;
                    case 6:
                        data = RecByte[5] * 256 + RecByte[4];
                        break;
                    case 7:
                        data = RecByte[7] * 256 + RecByte[6];
                        break;
                }

                // Reads the word as 16-bit two's complement: 0xFF38 = 65336 becomes 65535 − 65336
                // + 1 = 200, then −200.
                if (data >= 0x8000)
                {
                    data = (65535 - data) + 1;
                    data = (0 - data);
                }
                
                // A raw value of ±32767 maps to about ±t_max. With t_max = 100, raw 16384 gives
                // 16384 × 200 / 65535 ≈ 50.0, and raw −200 gives about −0.61.
                dat1 = (double)data * t_max * 2/ 65535;

                temp = (float)Math.Round(dat1, 2);

                // count is 0 at start and 60 after a full sweep. Either case clears the grid, and
                // that reading starts the new sweep at x = 0 without a line.
                if (count == 60 || count == 0)
                {
                    count = 0;
                    Draw_Background();
                }
                 
                // Clamping happens after rounding. For the range 0 to 100, any negative reading
                // shows and plots as 0 °C.
                if (temp >t_max)
                {
                    temp = t_max;
                }
                if (temp < t_min)
                {
                    temp = t_min;
                }

                
                textBox2.Text = temp.ToString() + "°C";
                textBox3.Text = count.ToString()+ "s";
                // The segment runs from step count−1 at TempLast to step count at temp. Refresh
                // shows the updated img.
                if(count != 0){
                    g.DrawLine(black_p, (int)TOX(count - 1), (int)TOY(TempLast), (int)TOX(count), (int)TOY(temp));
                    pictureBox1.Refresh();
                }
                count++;
                TempLast = temp;
            }
            black_p.Dispose();
		}
		/// <summary>
		/// With width 340 each step is 330/60 = 5.5 px, so step 59 lands at 329.5, drawn at 329.
		/// </summary>
		private float TOX(float a1)
		{
			return 5 + (pictureBox1.Width - 10) / 60.0f * a1;
		}
		/// <summary>
		/// With height 250, (250 − 10)/2 is 120, so t_max = 100 and b1 = 50 give 125 − 60 = 65, the
		/// 2/4 grid line. ±t_max gives 5 or 245.
		/// </summary>
		private float TOY(float b1)
		{
			return pictureBox1.Height / 2 - ((pictureBox1.Height - 10) / 2) / (float)(t_max ) * b1;
		}
        /// <summary>
        /// Clears img and draws the zero axis and dashed lines every 30 px. These match the
        /// quarters of t_max that TOY produces, and the side labels are set to the same values.
        /// </summary>
        private void Draw_Background()
        {
            g.Clear(System.Drawing.Color.White);
            p = new Pen(Color.Blue, 2);
            // Integer division: t_max = 150 gives 37, so the labels read 111, 74 and 37, while the
            // lines sit at 112.5, 75 and 37.5.
            int temp = t_max / 4;

            label8.Text = t_max.ToString() + " °C";
            label12.Text = (temp * 3).ToString() + " °C";
            label13.Text = (temp * 2).ToString() + " °C";
            label14.Text = (temp).ToString() + " °C";
            label15.Text = "0" + "°C";
            label16.Text = (-temp).ToString() + " °C";
            label17.Text = (-(temp * 2)).ToString() + " °C";
            label18.Text = (-(temp * 3)).ToString() + " °C";
            label19.Text = (-t_max).ToString() + " °C";

            p.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            //x
            g.DrawLine(p, 5, 125, 340, 125);
            //y and max and min
            g.DrawLine(p, 5, 125, 5, 5);
            // The vertical axis is drawn as two halves from the zero line at y = 125, up to 5 and
            // down to 245.
            g.DrawLine(p, 5, 125, 5, 245);

            p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;

            // Dashed lines at 5, 35, 65 and 95 are +t_max, 3/4, 2/4 and 1/4. Those at 155 to 245
            // below are the matching negative values.
            g.DrawLine(p, 5, 5, 340, 5);
            g.DrawLine(p, 5, 35, 340, 35);
            g.DrawLine(p, 5, 65, 340, 65);
            g.DrawLine(p, 5, 95, 340, 95);

            g.DrawLine(p, 5, 155, 340, 155);
            g.DrawLine(p, 5, 185, 340, 185);
            g.DrawLine(p, 5, 215, 340, 215);
            g.DrawLine(p, 5, 245, 340, 245);
            p.Dispose();
        }

        private void CAN2015_Paint(object sender, PaintEventArgs e)
        {
            // The bitmap is attached whenever the tab paints, so later drawing into img appears
            // after pictureBox1.Refresh.
            pictureBox1.Image = img;
        }
        /// <summary>
        /// Writes the same type code as Start but does not start polling or draw the grid. It
        /// leaves img blank and fills the limit boxes from the new range.
        /// </summary>
        private void rtd_type_SelectedIndexChanged(object sender, EventArgs e)
        {
            UInt16 Index;
            byte SubIndex;
            UInt16 ActualLen, ParaLen;
            byte[] ReturnData = new byte[100];
            byte[] pPara = new byte[4];
            int rtd_type_index;
            int temp_type = 32;

            rtd_type_index = rtd_type.SelectedIndex;
            channel_index = comboBox1.SelectedIndex;

            // Rebuilding g and clearing it erases any plotted trace, but not the axis labels.
            g.Dispose();
            g = System.Drawing.Graphics.FromImage(img);
            g.Clear(System.Drawing.Color.White);
            if (rtd_type_index <= 15)
            {
                temp_type = temp_type + rtd_type_index;
            }
            else if (rtd_type_index == 16)
            {
                temp_type = 128;
            }
            else if (rtd_type_index == 17)
            {
                temp_type = 129;
            }

            //Set temperature type
            Index = 0x2004;
            SubIndex = (byte)(channel_index + 1);
            ParaLen = 1;
            pPara[0] = (byte)temp_type;
            pPara[1] = 0x00;
            pPara[2] = 0;
            pPara[3] = 0;
            MForm.API.SDOWriteData(MForm.API.NodeNo, Index, SubIndex, ParaLen, pPara, out ActualLen, ReturnData);

            //Set Max and Min
            switch (rtd_type_index)
            {
                case 0: //Pt-100=> 攝氏-100-100度
                    t_max = 100;
                    t_min = -100;
                    break;
                case 1: //Pt-100=> 攝氏0-100度
                    t_max = 100;
                    t_min = 0;
                    break;
                case 2: //Pt-100=> 攝氏0-200度
                    t_max = 200;
                    t_min = 0;
                    break;
                case 3: //Pt-100=> 攝氏0-600度
                    t_max = 600;
                    t_min = 0;
                    break;
                case 4: //Pt-100=> 攝氏-100-100度
                    t_max = 100;
                    t_min = -100;
                    break;
                case 5: //Pt-100=> 攝氏0-100度
                    t_max = 100;
                    t_min = 0;
                    break;
                case 6: //Pt-100=> 攝氏0-200度
                    t_max = 200;
                    t_min = 0;
                    break;
                case 7: //Pt-100=> 攝氏0-600度
                    t_max = 600;
                    t_min = 0;
                    break;
                case 8: //Nickel 120 恆溫控制 => 攝氏-80-100度
                    t_max = 100;
                    t_min = -80;
                    break;
                case 9: //Nickel 120 恆溫控制 => 攝氏0-100度
                    t_max = 100;
                    t_min = 0;
                    break;
                case 10: //Pt-1000=> 攝氏-200-600度
                    t_max = 600;
                    t_min = -200;
                    break;
                case 11: //Cu-100 => 攝氏-20-150度
                    t_max = 150;
                    t_min = -20;
                    break;
                case 12: //Cu-100 => 攝氏0-200度
                    t_max = 200;
                    t_min = 0;
                    break;
                case 13: //Cu-1000 => 攝氏-20-150度
                    t_max = 150;
                    t_min = -20;
                    break;
                case 14: //Pt-100=> 攝氏-200-200度
                    t_max = 200;
                    t_min = -200;
                    break;
                case 15: //Pt-100=> 攝氏-200-200度
                    t_max = 200;
                    t_min = -200;
                    break;
                case 16://Pt_100_200_600_0.00385
                    t_max = 600;
                    t_min = -200;
                    break;
                case 17://Pt_100_200_600_0.003916
                    t_max = 600;
                    t_min = -200;
                    break;
            }

            Upper_Textbox.Text = t_max.ToString();
            Lower_Textbox.Text = t_min.ToString();
            // Entry 11, for example, gives 150, −20 and a delta of 170.
            Delta_Textbox.Text = (t_max-t_min).ToString();
        }

        /// <summary>
        /// Writes, in order, the mode switch, the trigger code and, when input is valid, one limit.
        /// The limit is scaled by the current t_max, so the type should be chosen before sending.
        /// </summary>
        private void Interrupt_send_Click(object sender, EventArgs e)
        {
            UInt16 Index;
            byte SubIndex;
            UInt16 ActualLen, ParaLen;
            byte[] ReturnData = new byte[100];
            byte[] pPara = new byte[4];
            // The channel chosen in comboBox1 is sent as subindex channel + 1.
            int channel = comboBox1.SelectedIndex;
            int mode_trigger = comboBox2.SelectedIndex;
            float upper=0.0f, lower=0.0f, delta=0.0f, switch_num=0.0f;
            bool isnumber = true;

            // List index 3 writes 0 to object 0x6403, and every other choice writes 1.
            if (mode_trigger == 3)
            {
                //Set mode_sw data
                Index = 0x6403;
                SubIndex = 0;
                ParaLen = 1;
                pPara[0] = 0;
                pPara[1] = 0x00;
                pPara[2] = 0;
                pPara[3] = 0;
                MForm.API.SDOWriteData(MForm.API.NodeNo, Index, SubIndex, ParaLen, pPara, out ActualLen, ReturnData);
            }
            else
            {
                //Set mode_sw data
                Index = 0x6403;
                SubIndex = 0;
                ParaLen = 1;
                pPara[0] = 1;
                pPara[1] = 0x00;
                pPara[2] = 0;
                pPara[3] = 0;
                MForm.API.SDOWriteData(MForm.API.NodeNo, Index, SubIndex, ParaLen, pPara, out ActualLen, ReturnData);
            }
            // A 10 ms pause separates each SDO write from the next.
            System.Threading.Thread.Sleep(10);
            //Set trigger data
            Index = 0x6401;
            SubIndex = (byte)(channel + 1);
            ParaLen = 1;
            // List index 3 is "7: Not use", so its trigger code is 7.
            pPara[0] = (byte)(mode_trigger == 3 ? 7 : mode_trigger);
            pPara[1] = 0x00;
            pPara[2] = 0;
            pPara[3] = 0;
            MForm.API.SDOWriteData(MForm.API.NodeNo, Index, SubIndex, ParaLen, pPara, out ActualLen, ReturnData);
            System.Threading.Thread.Sleep(10);

            // Converts °C to the module's 16-bit scale, with t_max mapping to 32767. For t_max =
            // 100 this is 327.67, so an upper limit of 50 gives 16383.5, sent as 16383 = 0x3FFF.
            switch_num = 32767f / t_max;

            // float.Parse uses the current culture and throws on empty or non-numeric text. The
            // catch turns that into a message and blocks the send.
            try
            {
                if (mode_trigger == 0)
                {
                    // An out-of-range value is still converted, but isnumber = false stops it from
                    // being written.
                    if (float.Parse(Upper_Textbox.Text) > t_max || float.Parse(Upper_Textbox.Text) < t_min)
                    {
                        MessageBox.Show("Wrong upper limit input!!");
                        isnumber = false;
                    }
                    // Adding 65536 gives the 16-bit two's-complement form, as for the lower limit.
                    upper = (UInt32)(float.Parse(Upper_Textbox.Text) * switch_num + 65536);
                }
                else if (mode_trigger == 1)
                {
                    if (float.Parse(Lower_Textbox.Text) < t_min || float.Parse(Lower_Textbox.Text) > t_max)
                    {
                        MessageBox.Show("Wrong lower limit input!!");
                        isnumber = false;
                    }
                    // With t_max = 100, −50 gives −16383.5 + 65536 = 49152.5, truncated to 49152 =
                    // 0xC000 and sent as bytes 00 C0.
                    lower = (UInt32)(float.Parse(Lower_Textbox.Text) * switch_num + 65536);
                }
                else if (mode_trigger == 2)
                {
                    if (float.Parse(Delta_Textbox.Text) > (t_max - t_min) || float.Parse(Delta_Textbox.Text) < 0)
                    {
                        MessageBox.Show("Wrong delta input!!");
                        isnumber = false;
                    }
                    // Delta is non-negative, so it gets no offset. With t_max = 100 the default
                    // 200 gives 65534 = 0xFFFE, sent as FE FF.
                    delta = (UInt32)(float.Parse(Delta_Textbox.Text) * switch_num);
                }
            }
            catch
            {
                MessageBox.Show("Wrong input!! Please input float number!!");
                isnumber = false;
            }
            if (isnumber)
            {
                // There is no case for list index 3. The write below then repeats the 0x6401 write
                // with trigger code 7 still in pPara.
                switch (mode_trigger)
                {
                    case 0:
                        Index = 0x6404;
                        SubIndex = (byte)(channel + 1);
                        // Each limit is sent as four bytes, with the top two always zero.
                        ParaLen = 4;
                        pPara[0] = (byte)(upper % 256);
                        pPara[1] = (byte)(upper / 256);
                        pPara[2] = 0;
                        pPara[3] = 0;
                        break;
                    case 1:
                        Index = 0x6405;
                        SubIndex = (byte)(channel + 1);
                        ParaLen = 4;
                        pPara[0] = (byte)(lower % 256);
                        pPara[1] = (byte)(lower / 256);
                        pPara[2] = 0;
                        pPara[3] = 0;
                        break;
                    case 2:
                        Index = 0x6406;
                        SubIndex = (byte)(channel + 1);
                        ParaLen = 4;
                        pPara[0] = (byte)(delta % 256);
                        pPara[1] = (byte)(delta / 256);
                        pPara[2] = 0;
                        pPara[3] = 0;
                        break;
                }

                MForm.API.SDOWriteData(MForm.API.NodeNo, Index, SubIndex, ParaLen, pPara, out ActualLen, ReturnData);
            }
        }
        
    }
}
