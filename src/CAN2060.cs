/*
 * A tab page that drives the four digital inputs and four digital outputs of one CAN node through
 * the main form's API. Start DI writes a value to object 0x1800 subindex 5 and starts a timer.
 * Each tick reads the last PDO data for ID 0x180 plus the tree-selected node number and appends
 * the low four bits of its first byte as a row of the grid's table. Stop DI writes zero back and
 * stops the timer. The outputs live in a cached byte, DO_data, which DO_Status fills by an SDO
 * read of 0x6200 subindex 1; each output button flips one bit of that cache, redraws its LED in a
 * shared bitmap and writes the whole byte back, so the cache must match the module before any
 * toggle.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Drawing;
 


namespace CPMUtility
{
    class CAN2060:TabPage
    {
        /// <summary>
        /// Main form whose API carries every SDO and PDO call here, and whose tree selection
        /// supplies the node number the timer polls.
        /// </summary>
        CPMUtility MForm;

         /// <summary>
         /// Off-screen canvas for the four LEDs; drawLed paints into it through g, and the picture
         /// box shows it once the page's Paint handler has assigned it.
         /// </summary>
         Bitmap img = new Bitmap(340,250);
        Graphics g;
        Pen p;
        /// <summary>
        /// Cached output byte in which bit n is output DOn; the toggle handlers build each write
        /// from this value instead of reading the module first.
        /// </summary>
        uint DO_data;
        /// <summary>
        /// Backs the input grid; its columns are rebuilt on each Start DI and one row is added for
        /// each new PDO sample.
        /// </summary>
        DataTable table=new DataTable("DI");
        DataColumn column;
        DataRow row;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Timer timer2;
        private System.Windows.Forms.Button btn_DO3;
        private System.Windows.Forms.Button btn_DO2;
        private System.Windows.Forms.Button btn_DO1;
        private System.Windows.Forms.Button btn_DO0;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.DataGrid dataGridView2;
        private System.Windows.Forms.Button Btn_SendStopMsg;
        private System.Windows.Forms.Button Btn_SendCANMsg;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Button get_status;

        public CAN2060(CPMUtility main_form)
        {           
            InitializeComponent();
            MForm = main_form;
            // InitializeComponent must run first because it creates g, which drawLed uses, and
            // MForm must be set first because the read goes through MForm.API; this call seeds
            // DO_data and the button labels before any toggle can happen.
            DO_Status();
        }

       

        /// <summary>
        /// Lays out the controls and wires their events; its last two steps create the Graphics
        /// over img and clear it to white, so every LED drawn later lands on a white canvas.
        /// </summary>
        private void InitializeComponent()
        {
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.timer2 = new System.Windows.Forms.Timer();
            this.btn_DO3 = new System.Windows.Forms.Button();
            this.btn_DO2 = new System.Windows.Forms.Button();
            this.btn_DO1 = new System.Windows.Forms.Button();
            this.btn_DO0 = new System.Windows.Forms.Button();
            this.label15 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.dataGridView2 = new System.Windows.Forms.DataGrid();
            this.Btn_SendStopMsg = new System.Windows.Forms.Button();
            this.Btn_SendCANMsg = new System.Windows.Forms.Button();
            this.label8 = new System.Windows.Forms.Label();
            this.get_status = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.White;
            this.pictureBox1.Location = new System.Drawing.Point(12, 274);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(370, 46);
            // 
            // timer2
            // 
            this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // btn_DO3
            // 
            this.btn_DO3.Location = new System.Drawing.Point(273, 245);
            this.btn_DO3.Name = "btn_DO3";
            this.btn_DO3.Size = new System.Drawing.Size(27, 23);
            this.btn_DO3.TabIndex = 88;
            this.btn_DO3.Text = "on";
            this.btn_DO3.Click += new System.EventHandler(this.btn_DO3_Click);
            // 
            // btn_DO2
            // 
            this.btn_DO2.Location = new System.Drawing.Point(193, 245);
            this.btn_DO2.Name = "btn_DO2";
            this.btn_DO2.Size = new System.Drawing.Size(27, 23);
            this.btn_DO2.TabIndex = 87;
            this.btn_DO2.Text = "on";
            this.btn_DO2.Click += new System.EventHandler(this.btn_DO2_Click);
            // 
            // btn_DO1
            // 
            this.btn_DO1.Location = new System.Drawing.Point(113, 245);
            this.btn_DO1.Name = "btn_DO1";
            this.btn_DO1.Size = new System.Drawing.Size(27, 23);
            this.btn_DO1.TabIndex = 86;
            this.btn_DO1.Text = "on";
            this.btn_DO1.Click += new System.EventHandler(this.btn_DO1_Click);
            // 
            // btn_DO0
            // 
            this.btn_DO0.Location = new System.Drawing.Point(33, 245);
            this.btn_DO0.Name = "btn_DO0";
            this.btn_DO0.Size = new System.Drawing.Size(27, 23);
            this.btn_DO0.TabIndex = 85;
            this.btn_DO0.Text = "on";
            this.btn_DO0.Click += new System.EventHandler(this.btn_DO0_Click);
            // 
            // label15
            // 
            this.label15.Location = new System.Drawing.Point(276, 231);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(24, 15);
            this.label15.Text = "DO3";
            // 
            // label14
            // 
            this.label14.Location = new System.Drawing.Point(196, 231);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(24, 15);
            this.label14.Text = "DO2";
            // 
            // label13
            // 
            this.label13.Location = new System.Drawing.Point(116, 231);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(24, 15);
            this.label13.Text = "DO1";
            // 
            // label12
            // 
            this.label12.Location = new System.Drawing.Point(36, 231);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(24, 15);
            this.label12.Text = "DO0";
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point(18, 21);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(64, 15);
            this.label9.Text = "Digital Input";
            // 
            // dataGridView2
            // 
            this.dataGridView2.Location = new System.Drawing.Point(12, 36);
            this.dataGridView2.Name = "dataGridView2";
            this.dataGridView2.Size = new System.Drawing.Size(370, 162);
            this.dataGridView2.TabIndex = 74;
            // 
            // Btn_SendStopMsg
            // 
            this.Btn_SendStopMsg.Location = new System.Drawing.Point(222, 9);
            this.Btn_SendStopMsg.Name = "Btn_SendStopMsg";
            this.Btn_SendStopMsg.Size = new System.Drawing.Size(107, 21);
            this.Btn_SendStopMsg.TabIndex = 73;
            this.Btn_SendStopMsg.Text = "Stop DI";
            this.Btn_SendStopMsg.Click += new System.EventHandler(this.Btn_SendStopMsg_Click);
            // 
            // Btn_SendCANMsg
            // 
            this.Btn_SendCANMsg.Location = new System.Drawing.Point(98, 9);
            this.Btn_SendCANMsg.Name = "Btn_SendCANMsg";
            this.Btn_SendCANMsg.Size = new System.Drawing.Size(99, 21);
            this.Btn_SendCANMsg.TabIndex = 70;
            this.Btn_SendCANMsg.Text = "Start DI";
            this.Btn_SendCANMsg.Click += new System.EventHandler(this.Btn_SendCANMsg_Click);
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(18, 210);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(71, 15);
            this.label8.Text = "Digital Output";
            // 
            // get_status
            // 
            this.get_status.Location = new System.Drawing.Point(98, 205);
            this.get_status.Name = "get_status";
            this.get_status.Size = new System.Drawing.Size(99, 23);
            this.get_status.TabIndex = 94;
            this.get_status.Text = "Get ouput status";
            this.get_status.Click += new System.EventHandler(this.get_status_Click);
            // 
            // Form2
            // 
            this.ClientSize = new System.Drawing.Size(402, 343);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.btn_DO3);
            this.Controls.Add(this.btn_DO2);
            this.Controls.Add(this.btn_DO1);
            this.Controls.Add(this.btn_DO0);
            this.Controls.Add(this.label15);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.dataGridView2);
            this.Controls.Add(this.Btn_SendStopMsg);
            this.Controls.Add(this.Btn_SendCANMsg);
            this.Controls.Add(this.get_status);
            this.Name = "CAN2060";
            this.Text = "Demo";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.CAN2060_Paint);
            this.ResumeLayout(false);

            g = Graphics.FromImage(img);
            g.Clear(Color.White);

        }

        private void Btn_SendCANMsg_Click(object sender, EventArgs e)
        {
            ushort Index;
            byte SubIndex;               
            ushort ByteWrite;          
            
            ushort ByteRead;
            byte[] InData = new byte[100];
            byte[] OutData = new byte[4];

            // Writes two bytes, 0xE8 and 0x03, to object 0x1800 subindex 5 of the API's node; read
            // as a little-endian number they give 1000. Stop DI writes zero to the same place.
            Index = 0x1800;
            SubIndex = 0x05;
            ByteWrite = 2;
            OutData[0] = 0xE8;
            OutData[1] = 0x03;
            OutData[2] = 0x00;
            OutData[3] = 0x00;
            MForm.API.SDOWriteData(MForm.API.NodeNo, Index, SubIndex, ByteWrite, OutData, out ByteRead, InData);

            // Reset drops the columns as well as the rows, so a second Start DI can add DI0 to DI3
            // again without a duplicate-name error, and the grid starts empty.
            table.Reset();

            //set DI0 format
            column = new DataColumn();
            // Each input column holds 0 or 1 as Int32; timer2_Tick fills them by these names, so
            // the names here and there must match.
            column.DataType = System.Type.GetType("System.Int32");
            column.ColumnName = "DI0";
            column.AutoIncrement = false;
            column.Caption = "DI0";
            column.ReadOnly = false;
            column.Unique = false;
            table.Columns.Add(column);
            

            //set DI1 format
            column = new DataColumn();
            column.DataType = System.Type.GetType("System.Int32");
            column.ColumnName = "DI1";
            column.AutoIncrement = false;
            column.Caption = "DI1";
            column.ReadOnly = false;
            column.Unique = false;
            table.Columns.Add(column);
            

            //set DI2 format
            column = new DataColumn();
            column.DataType = System.Type.GetType("System.Int32");
            column.ColumnName = "DI2";
            column.AutoIncrement = false;
            column.Caption = "DI2";
            column.ReadOnly = false;
            column.Unique = false;
            table.Columns.Add(column);
            

            //set DI3 format
            column = new DataColumn();
            column.DataType = System.Type.GetType("System.Int32");
            column.ColumnName = "DI3";
            column.AutoIncrement = false;
            column.Caption = "DI3";
            column.ReadOnly = false;
            column.Unique = false;
            table.Columns.Add(column);
            
            // The grid is bound to a view of the table, so rows that the timer adds later appear
            // without rebinding.
            System.Data.DataView view = new System.Data.DataView(table);
            view.RowStateFilter = DataViewRowState.CurrentRows | DataViewRowState.Added;
            dataGridView2.DataSource = view;
            // No Interval is set, so the timer ticks at the Windows Forms default until Stop DI
            // turns it off.
            timer2.Enabled = true;

        }

        /// <summary>
        /// Paints a 15 by 15 circle at (x, y) on img, yellow-green when a is true and gray
        /// otherwise, then refreshes the picture box so the change shows. The callers use y 10 and
        /// x 23, 103, 183 and 263, steps of 80 that match the spacing of the output buttons.
        /// </summary>
        private void drawLed(int x, int y, bool a)
        {
            SolidBrush m;
            if (a)
            {
                m = new SolidBrush(Color.GreenYellow);
            }
            else
            {
                m = new SolidBrush(Color.Gray);
            }
            g.FillEllipse(m, x, y, 15, 15);
            m.Dispose();
            this.pictureBox1.Refresh();
        }  

        private void timer2_Tick(object sender, EventArgs e)
        {
            ushort Ret, ID;
            byte IsNew, MsgLen;
            ushort NodeNumber;           
            byte[] data = new byte[8];
            // The number comes from the tag of the selected tree node, while the SDO writes use
            // MForm.API.NodeNo; the polled ID is 0x180 plus this number, so node 5 gives 0x185.
            NodeNumber = ((NodeArray)MForm.AllTree.SelectedNode.Tag).NodeNo;
            int[] DIdata = new int[8];

            ID = (ushort)(0x180 + NodeNumber); 
            Ret = MForm.API.GetPDOLastData(ID, out IsNew, out MsgLen, data);


            if (Ret == APIClass._00_CPM_NoError)
            {
                // A nonzero result or a zero IsNew adds no row, so the grid only grows when a new
                // sample is reported for this ID.
                if (IsNew != 0) // if any pdo data with ID is received
                {

                    // Math.Pow gives the masks 1, 2, 4 and 8, and the shift brings each bit down
                    // to 0 or 1. For data[0] = 0x05 the row is DI0 1, DI1 0, DI2 1, DI3 0; only
                    // the low four bits of the first byte are used.
                    for (int i = 0; i < 4; i++)
                    {
                        DIdata[i] = (data[0] & (int)(Math.Pow(2, i))) >> i;
                    }

                            row = table.NewRow();
                            row["DI0"] = DIdata[0];
                            row["DI1"] = DIdata[1];
                            row["DI2"] = DIdata[2];
                            row["DI3"] = DIdata[3];
                            table.Rows.Add(row);
                            // Moves the grid's current row to the one just added, so the newest
                            // sample is selected.
                            this.dataGridView2.CurrentRowIndex = this.table.Rows.Count - 1;

                  

                }
            }
        }

        private void Btn_SendStopMsg_Click(object sender, EventArgs e)
        {
            ushort Index;
            byte SubIndex;
            ushort ByteWrite;           
            ushort ByteRead;
            byte[] InData = new byte[100];
            byte[] OutData = new byte[4];

            Index = 0x1800;
            SubIndex = 0x05;
            ByteWrite = 2;            
            // Zero in 0x1800 subindex 5 replaces the value Start DI wrote. The timer stops
            // afterwards, so no more rows are added, but the table keeps its rows until the next
            // Start DI.
            OutData[0] = 0x00;
            OutData[1] = 0x00;
            OutData[2] = 0x00;
            OutData[3] = 0x00;

            
            MForm.API.SDOWriteData(MForm.API.NodeNo, Index, SubIndex, ByteWrite, OutData, out ByteRead, InData);
            timer2.Enabled = false;
        }

        /// <summary>
        /// Reads the output byte from object 0x6200 subindex 1 and makes the buttons and LEDs match
        /// it. This value is also the base that every later toggle changes, so it must run before
        /// the first toggle, which is why the constructor calls it. A failed read keeps the cached
        /// byte, and the buttons and LEDs show that.
        /// </summary>
        public void DO_Status()
        {
            ushort Index;
            byte SubIndex;
            uint ByteRead;
            byte[] InData = new byte[100];

            // This is the same object and subindex that the toggle handlers write, so the read
            // shows what they last set.
            Index = 0x6200;
            SubIndex = 1;

            if (MForm.API.SDOReadData(MForm.API.NodeNo, Index, SubIndex, out ByteRead, InData) == APIClass._00_CPM_NoError)
            {
                DO_data = InData[0];
            }

            // Each test masks one bit. With DO_data 0x05, DO0 and DO2 get a lit LED and the label
            // off, while DO1 and DO3 get gray and on. The label names the action of the next
            // click, which the toggle handlers rely on.
            if ((DO_data & 0x01) == 1)
            {
                this.btn_DO0.Text = "off";
                drawLed(0x17, 0x0A, true);
            }
            else
            {
                this.btn_DO0.Text = "on";
                drawLed(0x17, 0x0A, false);
            }

            if ((DO_data & 0x02) == 2)
            {
                this.btn_DO1.Text = "off";
                drawLed(0x67, 0x0A, true);
            }
            else
            {
                this.btn_DO1.Text = "on";
                drawLed(0x67, 0x0A, false);
            }

            if ((DO_data & 0x04) == 4)
            {
                this.btn_DO2.Text = "off";
                drawLed(0xB7, 0x0A, true);
            }
            else
            {
                this.btn_DO2.Text = "on";
                drawLed(0xB7, 0x0A, false);
            }

            if ((DO_data & 0x08) == 8)
            {
                this.btn_DO3.Text = "off";
                drawLed(0x107, 0x0A, true);
            }
            else
            {
                this.btn_DO3.Text = "on";
                drawLed(0x107, 0x0A, false);
            }
        }

        private void btn_DO0_Click(object sender, EventArgs e)
        {
            ushort Index;
            byte SubIndex;          
            ushort ByteWrite;           
            ushort ByteRead;
            byte[] InData = new byte[100];
            byte[] OutData = new byte[4];

            // The button text, not DO_data, picks the direction: on sets bit 0 and off clears it.
            // The LED and label change before the write is confirmed.
            if (this.btn_DO0.Text == "on")
            {
                DO_data |= 0x01;
                drawLed(0x17, 0x0A, true);
                this.btn_DO0.Text = "off";
            }
            else
            {
                // Masking with 0xfe clears bit 0 and also any bits of the uint cache above bit 7.
                DO_data &= 0xfe;
                drawLed(0x17, 0x0A, false);
                this.btn_DO0.Text = "on";
            }
            Index = 0x6200;
            SubIndex = 1;
            ByteWrite = 1;            
            // Only one byte is written, the low byte of the cache holding all four output bits, so
            // the other outputs are sent again with their cached values.
            OutData[0] = (byte)DO_data;
            OutData[1] = 0x00;
            OutData[2] = 0x00;
            OutData[3] = 0x00;
            if (MForm.API.SDOWriteData(MForm.API.NodeNo, Index, SubIndex, ByteWrite, OutData, out ByteRead, InData) != APIClass._00_CPM_NoError)
            {
                // The module did not take the write: the bit goes back and the page shows the
                // module's outputs again.
                DO_data ^= 0x01;
                DO_Status();
            }
        }
        /// <summary>
        /// Same flow as btn_DO0_Click for bit 1, mask 0x02 and the LED at x 103, including the
        /// revert and re-read when the write fails.
        /// </summary>
        private void btn_DO1_Click(object sender, EventArgs e)
        {
            ushort Index;
            byte SubIndex;           
            ushort ByteWrite;            
            ushort ByteRead;
            byte[] InData = new byte[100];
            byte[] OutData = new byte[4];

            if (this.btn_DO1.Text == "on")
            {
                DO_data |= 0x02;
                drawLed(0x67, 0x0A, true);
                this.btn_DO1.Text = "off";
            }
            else
            {
                DO_data &= 0xfd;
                drawLed(0x67, 0x0A, false);
                this.btn_DO1.Text = "on";
            }
            Index = 0x6200;
            SubIndex = 1;
            ByteWrite = 1;            
            OutData[0] = (byte)DO_data;
            OutData[1] = 0x00;
            OutData[2] = 0x00;
            OutData[3] = 0x00;
            if (MForm.API.SDOWriteData(MForm.API.NodeNo, Index, SubIndex, ByteWrite, OutData, out ByteRead, InData) != APIClass._00_CPM_NoError)
            {
                DO_data ^= 0x02;
                DO_Status();
            }
        }

        /// <summary>
        /// Same flow for bit 2, mask 0x04 and the LED at x 183; the clearing mask is 0xfb.
        /// </summary>
        private void btn_DO2_Click(object sender, EventArgs e)
        {
            ushort Index;
            byte SubIndex;
            ushort ByteWrite;            
            ushort ByteRead;
            byte[] InData = new byte[100];
            byte[] OutData = new byte[4];

            if (this.btn_DO2.Text == "on")
            {
                DO_data |= 0x04;
                drawLed(0xB7, 0x0A, true);
                this.btn_DO2.Text = "off";
            }
            else
            {
                DO_data &= 0xfb;
                drawLed(0xB7, 0x0A, false);
                this.btn_DO2.Text = "on";
            }
            Index = 0x6200;
            SubIndex = 1;
            ByteWrite = 1;            
            OutData[0] = (byte)DO_data;
            OutData[1] = 0x00;
            OutData[2] = 0x00;
            OutData[3] = 0x00;
            if (MForm.API.SDOWriteData(MForm.API.NodeNo, Index, SubIndex, ByteWrite, OutData, out ByteRead, InData) != APIClass._00_CPM_NoError)
            {
                DO_data ^= 0x04;
                DO_Status();
            }
        }

        /// <summary>
        /// Same flow for bit 3, mask 0x08 and the LED at x 263; the clearing mask is 0xf7.
        /// </summary>
        private void btn_DO3_Click(object sender, EventArgs e)
        {
            ushort Index;
            byte SubIndex;
            ushort ByteWrite;
            ushort ByteRead;
            byte[] InData = new byte[100];
            byte[] OutData = new byte[4];

            if (this.btn_DO3.Text == "on")
            {
                DO_data |= 0x08;
                drawLed(0x107, 0x0A, true);
                this.btn_DO3.Text = "off";
            }
            else
            {
                DO_data &= 0xf7;
                drawLed(0x107, 0x0A, false);
                this.btn_DO3.Text = "on";
            }
            Index = 0x6200;
            SubIndex = 1;
            ByteWrite = 1;
            OutData[0] = (byte)DO_data;
            OutData[1] = 0x00;
            OutData[2] = 0x00;
            OutData[3] = 0x00;
            if (MForm.API.SDOWriteData(MForm.API.NodeNo, Index, SubIndex, ByteWrite, OutData, out ByteRead, InData) != APIClass._00_CPM_NoError)
            {
                DO_data ^= 0x08;
                DO_Status();
            }
        }

        private void get_status_Click(object sender, EventArgs e)
        {
            // Re-reads the module's outputs on demand and redraws the buttons and LEDs from them.
            DO_Status();
        }

        private void CAN2060_Paint(object sender, PaintEventArgs e)
        {
            // Hands img to the picture box on each paint; until the first paint, the LEDs drawn
            // from the constructor are not shown.
            pictureBox1.Image = img;
        }
    }
}
