/*
 * A tab page that drives one CAN I/O module. Start and Stop write a two-byte value to entry 0x1800
 * sub 5 over SDO and switch timer2 on or off. While the timer runs, each tick reads the last PDO
 * frame and adds its first byte to a grid as eight 0/1 columns. The eight digital outputs share
 * one byte, DO_data: the toggle buttons edit it, each click writes it whole over SDO, and
 * DO_Status reloads it from entry 0x6200 sub 1. Output states are also drawn as circles into an
 * off-screen bitmap, which the Paint handler gives to pictureBox1.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using System.Data;

namespace CPMUtility
{
	class CAN2055:TabPage
	{
		/// <summary>
		/// Owning form, which supplies the CAN API, the current node number and the node tree. It
		/// must be set before DO_Status runs, because that method reads through MForm.API.
		/// </summary>
		private CPMUtility MForm;
		private System.Drawing.Pen p;
		private uint DO_data;
		private System.Data.DataColumn column;
		/// <summary>
		/// Holds the last row the tick handler added; nothing in this page reads it back.
		/// </summary>
		private System.Data.DataRow row;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Timer timer2;
		private System.Windows.Forms.Button btn_DO7;
		private System.Windows.Forms.Button btn_DO6;
		private System.Windows.Forms.Button btn_DO5;
		private System.Windows.Forms.Button btn_DO4;
		private System.Windows.Forms.Button btn_DO3;
		private System.Windows.Forms.Button btn_DO2;
		private System.Windows.Forms.Button btn_DO1;
		private System.Windows.Forms.Button btn_DO0;
		private System.Windows.Forms.Label label19;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.Label label16;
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
		/// <summary>
		/// Drawing surface over img, created at the end of InitializeComponent. drawLed draws
		/// through it, so nothing that draws LEDs can run before InitializeComponent.
		/// </summary>
		private System.Drawing.Graphics  g;
		/// <summary>
		/// Off-screen image of the LED row. It changes only when drawLed paints a circle, so a
		/// repaint shows the last states without redrawing them.
		/// </summary>
		private System.Drawing.Bitmap  img = new System.Drawing.Bitmap(340, 250);
		/// <summary>
		/// Backing table for the input grid; Start rebuilds its columns each time it is clicked.
		/// </summary>
		private System.Data.DataTable Table = new DataTable("DI");
		 
		/// <summary>
		/// The order matters: controls and g must exist, and MForm must be set, before DO_Status
		/// reads the outputs and draws their LEDs.
		/// </summary>
		public CAN2055(CPMUtility main_form)
		{
			InitializeComponent();
			MForm=main_form;
			DO_Status();
		}
		~CAN2055()
		{
		}

		/// <summary>
		/// Builds and places the controls and wires their events. timer2 keeps the WinForms default
		/// interval of 100 ms, so while input logging runs it polls about ten times a second. The
		/// last two lines bind g to img and clear it white, giving the LEDs a background before the
		/// first draw.
		/// </summary>
		private void InitializeComponent()
		{
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.timer2 = new System.Windows.Forms.Timer();
			this.btn_DO7 = new System.Windows.Forms.Button();
			this.btn_DO6 = new System.Windows.Forms.Button();
			this.btn_DO5 = new System.Windows.Forms.Button();
			this.btn_DO4 = new System.Windows.Forms.Button();
			this.btn_DO3 = new System.Windows.Forms.Button();
			this.btn_DO2 = new System.Windows.Forms.Button();
			this.btn_DO1 = new System.Windows.Forms.Button();
			this.btn_DO0 = new System.Windows.Forms.Button();
			this.label19 = new System.Windows.Forms.Label();
			this.label18 = new System.Windows.Forms.Label();
			this.label17 = new System.Windows.Forms.Label();
			this.label16 = new System.Windows.Forms.Label();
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
			// btn_DO7
			// 
			this.btn_DO7.Location = new System.Drawing.Point(313, 245);
			this.btn_DO7.Name = "btn_DO7";
			this.btn_DO7.Size = new System.Drawing.Size(27, 23);
			this.btn_DO7.TabIndex = 92;
			this.btn_DO7.Text = "on";
			this.btn_DO7.Click += new System.EventHandler(this.btn_DO7_Click);
			// 
			// btn_DO6
			// 
			this.btn_DO6.Location = new System.Drawing.Point(273, 245);
			this.btn_DO6.Name = "btn_DO6";
			this.btn_DO6.Size = new System.Drawing.Size(27, 23);
			this.btn_DO6.TabIndex = 91;
			this.btn_DO6.Text = "on";
			this.btn_DO6.Click += new System.EventHandler(this.btn_DO6_Click);
			// 
			// btn_DO5
			// 
			this.btn_DO5.Location = new System.Drawing.Point(233, 245);
			this.btn_DO5.Name = "btn_DO5";
			this.btn_DO5.Size = new System.Drawing.Size(27, 23);
			this.btn_DO5.TabIndex = 90;
			this.btn_DO5.Text = "on";
			this.btn_DO5.Click += new System.EventHandler(this.btn_DO5_Click);
			// 
			// btn_DO4
			// 
			this.btn_DO4.Location = new System.Drawing.Point(193, 245);
			this.btn_DO4.Name = "btn_DO4";
			this.btn_DO4.Size = new System.Drawing.Size(27, 23);
			this.btn_DO4.TabIndex = 89;
			this.btn_DO4.Text = "on";
			this.btn_DO4.Click += new System.EventHandler(this.btn_DO4_Click);
			// 
			// btn_DO3
			// 
			this.btn_DO3.Location = new System.Drawing.Point(153, 245);
			this.btn_DO3.Name = "btn_DO3";
			this.btn_DO3.Size = new System.Drawing.Size(27, 23);
			this.btn_DO3.TabIndex = 88;
			this.btn_DO3.Text = "on";
			this.btn_DO3.Click += new System.EventHandler(this.btn_DO3_Click);
			// 
			// btn_DO2
			// 
			this.btn_DO2.Location = new System.Drawing.Point(113, 245);
			this.btn_DO2.Name = "btn_DO2";
			this.btn_DO2.Size = new System.Drawing.Size(27, 23);
			this.btn_DO2.TabIndex = 87;
			this.btn_DO2.Text = "on";
			this.btn_DO2.Click += new System.EventHandler(this.btn_DO2_Click);
			// 
			// btn_DO1
			// 
			this.btn_DO1.Location = new System.Drawing.Point(73, 245);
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
			// label19
			// 
			this.label19.Location = new System.Drawing.Point(316, 231);
			this.label19.Name = "label19";
			this.label19.Size = new System.Drawing.Size(26, 15);
			this.label19.Text = "DO7";
			// 
			// label18
			// 
			this.label18.Location = new System.Drawing.Point(276, 231);
			this.label18.Name = "label18";
			this.label18.Size = new System.Drawing.Size(26, 15);
			this.label18.Text = "DO6";
			// 
			// label17
			// 
			this.label17.Location = new System.Drawing.Point(236, 231);
			this.label17.Name = "label17";
			this.label17.Size = new System.Drawing.Size(26, 15);
			this.label17.Text = "DO5";
			// 
			// label16
			// 
			this.label16.Location = new System.Drawing.Point(196, 231);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(26, 15);
			this.label16.Text = "DO4";
			// 
			// label15
			// 
			this.label15.Location = new System.Drawing.Point(156, 231);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(26, 15);
			this.label15.Text = "DO3";
			// 
			// label14
			// 
			this.label14.Location = new System.Drawing.Point(118, 231);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(26, 15);
			this.label14.Text = "DO2";
			// 
			// label13
			// 
			this.label13.Location = new System.Drawing.Point(76, 231);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(26, 15);
			this.label13.Text = "DO1";
			// 
			// label12
			// 
			this.label12.Location = new System.Drawing.Point(36, 231);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(26, 15);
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
			this.dataGridView2.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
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
			// CAN2055
			// 
			this.ClientSize = new System.Drawing.Size(402, 343);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.btn_DO7);
			this.Controls.Add(this.btn_DO6);
			this.Controls.Add(this.btn_DO5);
			this.Controls.Add(this.btn_DO4);
			this.Controls.Add(this.btn_DO3);
			this.Controls.Add(this.btn_DO2);
			this.Controls.Add(this.btn_DO1);
			this.Controls.Add(this.btn_DO0);
			this.Controls.Add(this.label19);
			this.Controls.Add(this.label18);
			this.Controls.Add(this.label17);
			this.Controls.Add(this.label16);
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
			this.Name = "CAN2055";
			this.Text = "Demo";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.CAN2055_Paint);
			this.ResumeLayout(false);
           
            g = System.Drawing.Graphics.FromImage(img);
            g.Clear(System.Drawing.Color.White); 
		}

		/// <summary>
		/// Start: sends the nonzero value to 0x1800 sub 5, recreates the eight DI columns, binds
		/// the grid to a view of the table, and then starts polling.
		/// </summary>
		private void Btn_SendCANMsg_Click(Object sender, System.EventArgs e) 
		{
			UInt16  main_idx = 0x1800;
			byte   sub_idx = 0x05;
			UInt16   data_len = 2;			// 傳送的Data數量
			byte[]   data_arr = new byte[4];	// 傳送的Data
			UInt16  ret_len; 
			byte[] ret_data = new byte[100];


			main_idx = 0x1800;
			sub_idx = 0x05;
			data_len = 2;
			// Only the first two bytes go out (data_len 2). Read low byte first, they make 0x03E8,
			// which is 1000. Stop writes zeros to the same entry.
			data_arr[0] = 0xE8;
			data_arr[1] = 0x03;
			data_arr[2] = 0x00;
			data_arr[3] = 0x00;

			// The return code is not checked, so the table is rebuilt and the timer starts
			// whatever the write returns.
			MForm.API.SDOWriteData(MForm.API.NodeNo, main_idx, sub_idx, data_len, data_arr, out ret_len, ret_data);

            // Reset drops all rows and columns. Without it, a second Start would add a second DI0
            // column, which DataColumnCollection rejects with DuplicateNameException. As a result,
            // earlier samples disappear on every Start.
            Table.Reset();
			column=new DataColumn();
            column.DataType=System.Type.GetType("System.Int32"); 
            column.ColumnName="DI0";
            column.AutoIncrement=false;
            column.Caption="DI0";
            column.ReadOnly=false;
            column.Unique=false;
            Table.Columns.Add(column);

            column=new DataColumn();
            column.DataType=System.Type.GetType("System.Int32"); 
            column.ColumnName="DI1";
            column.AutoIncrement=false;
            column.Caption="DI1";
            column.ReadOnly=false;
            column.Unique=false;
            Table.Columns.Add(column);

			column=new DataColumn();
            column.DataType=System.Type.GetType("System.Int32"); 
            column.ColumnName="DI2";
            column.AutoIncrement=false;
            column.Caption="DI2";
            column.ReadOnly=false;
            column.Unique=false;
            Table.Columns.Add(column);

            column=new DataColumn();
            column.DataType=System.Type.GetType("System.Int32"); 
            column.ColumnName="DI3";
            column.AutoIncrement=false;
            column.Caption="DI3";
            column.ReadOnly=false;
            column.Unique=false;
            Table.Columns.Add(column);

            column=new DataColumn();
            column.DataType=System.Type.GetType("System.Int32"); 
            column.ColumnName="DI4";
            column.AutoIncrement=false;
            column.Caption="DI4";
            column.ReadOnly=false;
            column.Unique=false;
            Table.Columns.Add(column);

			column=new DataColumn();
            column.DataType=System.Type.GetType("System.Int32"); 
            column.ColumnName="DI5";
            column.AutoIncrement=false;
            column.Caption="DI5";
            column.ReadOnly=false;
            column.Unique=false;
            Table.Columns.Add(column);

            column=new DataColumn();
            column.DataType=System.Type.GetType("System.Int32"); 
            column.ColumnName="DI6";
            column.AutoIncrement=false;
            column.Caption="DI6";
            column.ReadOnly=false;
            column.Unique=false;
            Table.Columns.Add(column);

            column=new DataColumn();
            column.DataType=System.Type.GetType("System.Int32"); 
            column.ColumnName="DI7";
            column.AutoIncrement=false;
            column.Caption="DI7";
            column.ReadOnly=false;
            column.Unique=false;
            Table.Columns.Add(column);

			//指定表格欄位
            DataView view = new DataView(Table);
          // The view shows newly added rows as well as the current ones, so rows appended by the
          // tick handler appear in the grid.
          view.RowStateFilter = DataViewRowState.Added | DataViewRowState.CurrentRows;
           
            dataGridView2.DataSource = view;
			// The timer is enabled last, so the first tick always finds the DI columns it fills.
			timer2.Enabled = true;
		}

		/// <summary>
		/// Paints one LED as a 15x15 circle into img, green-yellow when a is true and gray when it
		/// is false, then refreshes the picture box so the change shows at once.
		/// </summary>
		private void drawLed(int x,int y,bool a) 
		{
			System.Drawing.SolidBrush myBrush;
			if (a==true) 
			{
				myBrush = new System.Drawing.SolidBrush(Color.GreenYellow);
			}
			else 
			{
				myBrush = new System.Drawing.SolidBrush(Color.Gray); 
			}
			// Callers pass x = 23 + 40*n, so DO0 is drawn at 23 and DO7 at 303. The picture box
			// sits at x 12, which puts LED n near 35 + 40*n on the page, under button n at 33 +
			// 40*n.
			g.FillEllipse(myBrush, x, y, 15, 15);
			// Each call creates its own brush, so it is disposed here once the fill is done.
			myBrush.Dispose();
            pictureBox1.Refresh();
		}

        /// <summary>
        /// Runs every timer interval while input logging is on. Each new PDO frame becomes one grid
        /// row.
        /// </summary>
        private void timer2_Tick(object sender, EventArgs e)
        {
            
            UInt16 retValue;
            byte is_new, len;
            // The node comes from the tree's selected node, not from MForm.API.NodeNo as the SDO
            // writes use, so the two must refer to the same module.
            UInt16 node_no = ((NodeArray)MForm.AllTree.SelectedNode.Tag).NodeNo;
            byte[] Data_Array = new byte[8];
            int[] DI = new int[8];
            
            // 0x180 plus the node number; node 5, for example, gives 0x185.
            UInt16 CobId=(ushort)(0x180+node_no);
	        retValue = MForm.API.GetPDOLastData(CobId, out is_new, out len, Data_Array);

	        // Nonzero retValue or no new frame adds no row, so a tick with no received PDO
	        // leaves the grid unchanged.
	        if(retValue==APIClass._00_CPM_NoError && is_new!=0)
	        {
		        for(int i=0;i<8;i++)
		        {
			        // Isolates bit i of the first data byte as 0 or 1. With Data_Array[0] = 0x05,
			        // DI0 and DI2 are 1 and the other six are 0. The frame's remaining bytes are
			        // not used.
			        DI[i] = (Data_Array[0] & ((0x1) << i)) >> i;
		        }

                DataRow myrow;
                myrow = Table.NewRow();
                myrow["DI0"] = DI[0];
                myrow["DI1"] = DI[1];
                myrow["DI2"] = DI[2];
                myrow["DI3"] = DI[3];
                myrow["DI4"] = DI[4];
                myrow["DI5"] = DI[5];
                myrow["DI6"] = DI[6];
                myrow["DI7"] = DI[7];
                Table.Rows.Add(myrow);
                row = myrow;

                // Moves the grid's current row to the newest sample, so the display follows the
                // data as it arrives.
                dataGridView2.CurrentRowIndex = Table.Rows.Count - 1;
	       }
        }

		/// <summary>
		/// Stop: writes zero to the same entry Start set, then halts polling. The table is kept, so
		/// the grid still shows the collected rows until the next Start.
		/// </summary>
		private void Btn_SendStopMsg_Click(Object sender, System.EventArgs e) 
		{
			UInt16  main_idx = 0x1800;
			byte   sub_idx = 0x05;
			UInt16   data_len = 2;			// 傳送的Data數量
			byte[]   data_arr = new byte[4];	// 傳送的Data
			UInt16  ret_len; 
			byte[] ret_data = new byte[100];


			main_idx = 0x1800;
			sub_idx = 0x05;
			data_len = 2;
			data_arr[0] = 0x00;
			data_arr[1] = 0x00;
			data_arr[2] = 0x00;
			data_arr[3] = 0x00;

			MForm.API.SDOWriteData(MForm.API.NodeNo, main_idx, sub_idx, data_len, data_arr, out ret_len, ret_data);
			// The timer is turned off whether or not the write succeeded.
			timer2.Enabled = false;
		}

        /// <summary>
        /// Reloads the outputs from the module and makes every button and LED match DO_data. A
        /// button reads "off" when its output is on, because its text names the action the next
        /// click performs. The click handlers read that text to decide which way to toggle, so this
        /// method is what brings text and bits back into step.
        /// </summary>
        public void DO_Status()
        {
            UInt16 main_idx = 0x6200;
            byte sub_idx = 0x01;
            uint ret_len;
            byte[] ret_data = new byte[100];
            //發送SDO
            // DO_data is the shadow copy of the eight outputs that every toggle button edits. Only
            // its low byte is ever sent. A failed read keeps it as it was.
            if (MForm.API.SDOReadData(MForm.API.NodeNo, main_idx, sub_idx, out ret_len, ret_data) == APIClass._00_CPM_NoError)
            {
                // Only the first returned byte is used, one bit per output, bit 0 for DO0.
                DO_data = ret_data[0];
            }

            // Example: DO_data = 0x05 turns DO0 and DO2 on, so their buttons read "off" with green
            // LEDs, and the rest read "on" with gray LEDs.
            if ((DO_data & 0x01) == 0x01)
            {
                btn_DO0.Text = "off";
                drawLed(23, 10, true);
            }
            else
            {
                btn_DO0.Text = "on";
                drawLed(23, 10, false);
            }

            if ((DO_data & 0x02) == 0x02)
            {
                btn_DO1.Text = "off";
                drawLed(63, 10, true);
            }
            else
            {
                btn_DO1.Text = "on";
                drawLed(63, 10, false);
            }

            if ((DO_data & 0x04) == 0x04)
            {
                btn_DO2.Text = "off";
                drawLed(103, 10, true);
            }
            else
            {
                btn_DO2.Text = "on";
                drawLed(103, 10, false);
            }

            if ((DO_data & 0x08) == 0x08)
            {
                btn_DO3.Text = "off";
                drawLed(143, 10, true);
            }
            else
            {
                btn_DO3.Text = "on";
                drawLed(143, 10, false);
            }
            if ((DO_data & 0x10) == 0x10)
            {
                btn_DO4.Text = "off";
                drawLed(183, 10, true);
            }
            else
            {
                btn_DO4.Text = "on";
                drawLed(183, 10, false);
            }
            if ((DO_data & 0x20) == 0x20)
            {
                btn_DO5.Text = "off";
                drawLed(223, 10, true);
            }
            else
            {
                btn_DO5.Text = "on";
                drawLed(223, 10, false);
            }
            if ((DO_data & 0x40) == 0x40)
            {
                btn_DO6.Text = "off";
                drawLed(263, 10, true);
            }
            else
            {
                btn_DO6.Text = "on";
                drawLed(263, 10, false);
            }
            if ((DO_data & 0x80) == 0x80)
            {
                btn_DO7.Text = "off";
                drawLed(303, 10, true);
            }
            else
            {
                btn_DO7.Text = "on";
                drawLed(303, 10, false);
            }
        }

        /// <summary>
        /// Toggles DO0. It updates the shadow byte and the screen first, then writes the whole
        /// byte. If the write fails, it undoes the bit and reloads the real state from the module.
        /// </summary>
        private void btn_DO0_Click(object sender, EventArgs e)
        {
            //發送SDO
            UInt16 main_idx = 0x6200;
            byte sub_idx = 0x01;
            UInt16 ret_len;

            UInt16 data_len = 1;
            byte[] Data_Array = new byte[4];
            byte[] ret_data = new byte[100];

            // The button's own text is the current state of this output: "on" means it is off now
            // and should be switched on.
            if (btn_DO0.Text == "on")
            {
                DO_data |= 0x01;
                drawLed(23, 10, true);
                btn_DO0.Text = "off";
            }
            else
            {
                // Clearing with 0xfe keeps bits 1 to 7. For example, 0x03 becomes 0x02, so only
                // DO0 changes.
                DO_data &= 0xfe;
                drawLed(23, 10, false);
                btn_DO0.Text = "on";
            }

            main_idx = 0x6200;
            sub_idx = 0x01; //第一個DO
            data_len = 1;
            // Only the low byte is sent, with data_len 1. The three zero bytes pad the four-byte
            // buffer.
            Data_Array[0] = (byte)DO_data;
            Data_Array[1] = 0;
            Data_Array[2] = 0;
            Data_Array[3] = 0;
            // The whole output byte goes in one SDO write to 0x6200 sub 1.
            if (MForm.API.SDOWriteData(MForm.API.NodeNo, main_idx, sub_idx,data_len, Data_Array, out ret_len, ret_data) != APIClass._00_CPM_NoError)
            {
                // The module did not take the write: the bit goes back and the page shows the
                // module's outputs again.
                DO_data ^= 0x01;
                // DO_Status then tries a fresh read. If that read fails too, the page shows the
                // restored DO_data.
                DO_Status();
            }
        }

        /// <summary>
        /// Same pattern as DO0 for bit 1: set mask 0x02, clear mask 0xfd, LED at x 63.
        /// </summary>
        private void btn_DO1_Click(object sender, EventArgs e)
        {
            //發送SDO
            UInt16 main_idx = 0x6200;
            byte sub_idx = 0x01;
            UInt16 ret_len;

            UInt16 data_len = 1;
            byte[] Data_Array = new byte[4];
            byte[] ret_data = new byte[100];

            if(btn_DO1.Text=="on")
            {
                DO_data|=0x02;
                drawLed(63,10,true);
                btn_DO1.Text="off";
            }
            else
            {
                // Example: 0x03 becomes 0x01, and the other outputs keep their bits in the byte
                // that is written next.
                DO_data &=0xfd;
                drawLed(63,10,false);
                btn_DO1.Text="on";
            }

            main_idx = 0x6200;
            sub_idx = 0x01;//第一個DO
            data_len = 1;
            Data_Array[0] = (byte)DO_data;
            Data_Array[1] = 0;
            Data_Array[2] = 0;
            Data_Array[3] = 0;
            if (MForm.API.SDOWriteData(MForm.API.NodeNo, main_idx, sub_idx,data_len, Data_Array, out ret_len, ret_data) != APIClass._00_CPM_NoError)
            {
                // XOR undoes exactly the bit just toggled, whichever way it went, because the
                // write only returns here after the change.
                DO_data ^= 0x02;
                DO_Status();
            }
        }

        /// <summary>
        /// Same pattern for bit 2: masks 0x04 and 0xfb, LED at x 103.
        /// </summary>
        private void btn_DO2_Click(object sender, EventArgs e)
        {
            //發送SDO
            UInt16 main_idx = 0x6200;
            byte sub_idx = 0x01;
            UInt16 ret_len;

            UInt16 data_len = 1;
            byte[] Data_Array = new byte[4];
            byte[] ret_data = new byte[100];

            if(btn_DO2.Text=="on")
            {
                DO_data|=0x04;
                drawLed(103,10,true);
                btn_DO2.Text="off";
            }
            else
            {
                DO_data &=0xfb;
                drawLed(103,10,false);
                btn_DO2.Text="on";
            }

            main_idx = 0x6200;
            sub_idx = 0x01;//第一個DO
            data_len = 1;
            Data_Array[0] = (byte)DO_data;
            Data_Array[1] = 0;
            Data_Array[2] = 0;
            Data_Array[3] = 0;
            if (MForm.API.SDOWriteData(MForm.API.NodeNo, main_idx, sub_idx,data_len, Data_Array, out ret_len, ret_data) != APIClass._00_CPM_NoError)
            {
                DO_data ^= 0x04;
                DO_Status();
            }
        }

        /// <summary>
        /// Same pattern for bit 3: masks 0x08 and 0xf7, LED at x 143.
        /// </summary>
        private void btn_DO3_Click(object sender, EventArgs e)
        {
            //發送SDO
            UInt16 main_idx = 0x6200;
            byte sub_idx = 0x01;
            UInt16 ret_len;

            UInt16 data_len = 1;
            byte[] Data_Array = new byte[4];
            byte[] ret_data = new byte[100];

            if(btn_DO3.Text=="on")
            {
                DO_data|=0x08;
                drawLed(143,10,true);
                btn_DO3.Text="off";
            }
            else
            {
                DO_data &=0xf7;
                drawLed(143,10,false);
                btn_DO3.Text="on";
            }

            main_idx = 0x6200;
            sub_idx = 0x01;//第一個DO
            data_len = 1;
            Data_Array[0] = (byte)DO_data;
            Data_Array[1] = 0;
            Data_Array[2] = 0;
            Data_Array[3] = 0;
            if (MForm.API.SDOWriteData(MForm.API.NodeNo, main_idx, sub_idx,data_len, Data_Array, out ret_len, ret_data) != APIClass._00_CPM_NoError)
            {
                DO_data ^= 0x08;
                DO_Status();
            }
        }

        /// <summary>
        /// Same pattern for bit 4: masks 0x10 and 0xef, LED at x 183.
        /// </summary>
        private void btn_DO4_Click(object sender, EventArgs e)
        {
            //發送SDO
            UInt16 main_idx = 0x6200;
            byte sub_idx = 0x01;
            UInt16 ret_len;

            UInt16 data_len = 1;
            byte[] Data_Array = new byte[4];
            byte[] ret_data = new byte[100];

            if(btn_DO4.Text=="on")
            {
                DO_data|=0x10;
                drawLed(183,10,true);
                btn_DO4.Text="off";
            }
            else
            {
                DO_data &=0xef;
                drawLed(183,10,false);
                btn_DO4.Text="on";
            }

            main_idx = 0x6200;
            sub_idx = 0x01; //第一個DO
            data_len = 1;
            Data_Array[0] = (byte)DO_data;
            Data_Array[1] = 0;
            Data_Array[2] = 0;
            Data_Array[3] = 0;
            if (MForm.API.SDOWriteData(MForm.API.NodeNo, main_idx, sub_idx,data_len, Data_Array, out ret_len, ret_data) != APIClass._00_CPM_NoError)
            {
                DO_data ^= 0x10;
                DO_Status();
            }
        }

        /// <summary>
        /// Same pattern for bit 5: masks 0x20 and 0xdf, LED at x 223.
        /// </summary>
        private void btn_DO5_Click(object sender, EventArgs e)
        {
            //發送SDO
            UInt16 main_idx = 0x6200;
            byte sub_idx = 0x01;
            UInt16 ret_len;

            UInt16 data_len = 1;
            byte[] Data_Array = new byte[4];
            byte[] ret_data = new byte[100];
            if (btn_DO5.Text == "on")
            {
                DO_data |= 0x20;
                drawLed(223, 10, true);
                btn_DO5.Text = "off";
            }
            else
            {
                DO_data &= (0xdf);
                drawLed(223, 10, false);
                btn_DO5.Text = "on";
            }

            main_idx = 0x6200;
            sub_idx = 0x01; //第一個DO
            data_len = 1;
            Data_Array[0] = (byte)DO_data;
            Data_Array[1] = 0;
            Data_Array[2] = 0;
            Data_Array[3] = 0;
            if (MForm.API.SDOWriteData(MForm.API.NodeNo, main_idx, sub_idx, data_len, Data_Array, out ret_len, ret_data) != APIClass._00_CPM_NoError)
            {
                DO_data ^= 0x20;
                DO_Status();
            }
        }
        
        /// <summary>
        /// Same pattern for bit 6: masks 0x40 and 0xbf, LED at x 263.
        /// </summary>
        private void btn_DO6_Click(object sender, EventArgs e)
        {
            //發送SDO
            UInt16 main_idx = 0x6200;
            byte sub_idx = 0x01;
            UInt16 ret_len;

            UInt16 data_len = 1;
            byte[] Data_Array = new byte[4];
            byte[] ret_data = new byte[100];

            if(btn_DO6.Text=="on")
            {
                DO_data|=0x40;
                drawLed(263,10,true);
                btn_DO6.Text="off";
            }
            else
            {
                DO_data &=0xbf;
                drawLed(263,10,false);
                btn_DO6.Text="on";
            }

            main_idx = 0x6200;
            sub_idx = 0x01; //第一個DO
            data_len = 1;
            Data_Array[0] = (byte)DO_data;
            Data_Array[1] = 0;
            Data_Array[2] = 0;
            Data_Array[3] = 0;
            if (MForm.API.SDOWriteData(MForm.API.NodeNo, main_idx, sub_idx,data_len, Data_Array, out ret_len, ret_data) != APIClass._00_CPM_NoError)
            {
                DO_data ^= 0x40;
                DO_Status();
            }
        }

        /// <summary>
        /// Same pattern for bit 7: masks 0x80 and 0x7f, LED at x 303, the last circle in the row.
        /// </summary>
        private void btn_DO7_Click(object sender, EventArgs e)
        {
            //發送SDO
            UInt16 main_idx = 0x6200;
            byte sub_idx = 0x01;
            UInt16 ret_len;

            UInt16 data_len = 1;
            byte[] Data_Array = new byte[4];
            byte[] ret_data = new byte[100];

            if(btn_DO7.Text=="on")
            {
                DO_data|=0x80;
                drawLed(303,10,true);
                btn_DO7.Text="off";
            }
            else
            {
                // Clearing the top bit, for example 0xFF becomes 0x7F.
                DO_data &=0x7f;
                drawLed(303,10,false);
                btn_DO7.Text="on";
            }

            main_idx = 0x6200;
            sub_idx = 0x01; //第一個DO
            data_len = 1;
            Data_Array[0] = (byte)DO_data;
            Data_Array[1] = 0;
            Data_Array[2] = 0;
            Data_Array[3] = 0;
            if (MForm.API.SDOWriteData(MForm.API.NodeNo, main_idx, sub_idx,data_len, Data_Array, out ret_len, ret_data) != APIClass._00_CPM_NoError)
            {
                DO_data ^= 0x80;
                DO_Status();
            }
        }

        /// <summary>
        /// Lets the user re-read the outputs, for example after another tool changed them, and
        /// brings buttons and LEDs back in step with the module.
        /// </summary>
        private void get_status_Click(object sender, EventArgs e)
        {
            DO_Status();
        }

        /// <summary>
        /// Sets the picture box image to img on every page paint. drawLed changes the bitmap, and
        /// its refresh makes the picture box redraw it.
        /// </summary>
        private void CAN2055_Paint(object sender, PaintEventArgs e)
        {
            pictureBox1.Image = img;
        }
   }
}
