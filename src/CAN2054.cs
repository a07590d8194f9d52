/*
 * A tab page that drives one CANopen digital I/O node through MForm.API. Start writes a nonzero
 * value into object 0x1800 subindex 5 and enables timer2. Each tick then polls the last PDO frame
 * from 0x180 plus the node number and appends its eight input bits as a row of the DI table shown
 * in the grid, while Stop writes zero there and halts the timer. The outputs are held in the
 * cached byte DO_data, which DO_Status loads from object 0x6200 subindex 1 and each toggle button
 * rewrites whole. Output states are drawn as LEDs into the offscreen bitmap img through g, and the
 * page's Paint handler hands that bitmap to pictureBox1.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using PACNET;

namespace CPMUtility
{
	internal class CAN2054 : TabPage
	{
		private CPMUtility MForm;
		private Graphics g;
		private System.Drawing.Pen p;
		
		/// <summary>
		/// Output image: only the low eight bits are used, bit n for DOn, and it is cast to byte
		/// before each write. It stays zero until a read of the module succeeds.
		/// </summary>
		private uint DO_data;
		
		/// <summary>
		/// Scratch references reused while building columns and rows; no method relies on what they
		/// hold between calls.
		/// </summary>
		private DataColumn column;
		private DataRow row;
		
		private PictureBox pictureBox1;
		private Timer timer2;
		private Button btn_DO7;
		private Button btn_DO6;
		private Button btn_DO5;
		private Button btn_DO4;
		private Button btn_DO3;
		private Button btn_DO2;
		private Button btn_DO1;
		private Button btn_DO0;
		private Label label19;
		private Label label18;
		private Label label17;
		private Label label16;
		private Label label15;
		private Label label14;
		private Label label13;
		private Label label12;
		private Label label9;
		private DataGrid dataGridView2;
		
		private Button Btn_SendStopMsg;
		private Button Btn_SendCANMsg;
		private Label label8;
		private Button get_status;
		
		/// <summary>
		/// Offscreen canvas for the LEDs, which occupy x 23 to 318 and y 10 to 25, inside both this
		/// bitmap and the 370 by 46 picture box.
		/// </summary>
		private Bitmap img=new Bitmap(340,250);
		/// <summary>
		/// Starts with no columns; Start builds them, so rows can only be added after Start has
		/// run.
		/// </summary>
		private DataTable table=new DataTable("DI");
		
		public CAN2054(CPMUtility main_form)
		{
			// InitializeComponent creates g from img, and DO_Status below draws through g, so
			// these two calls cannot swap.
			InitializeComponent();
			this.MForm=main_form;
  			// Reads the module's outputs so the button labels and LEDs match them as soon as the
  			// page exists.
  			DO_Status();
		}

 		~CAN2054()
		{
 		}
        
        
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
			this.pictureBox1.BackColor = System.Drawing.Color.White;
			this.pictureBox1.Location = new System.Drawing.Point(12, 274);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(370, 46);
			this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
			this.btn_DO7.Location = new System.Drawing.Point(313, 245);
			this.btn_DO7.Name = "btn_DO7";
			this.btn_DO7.Size = new System.Drawing.Size(27, 23);
			this.btn_DO7.TabIndex = 92;
			this.btn_DO7.Text = "on";
			this.btn_DO7.Click += new System.EventHandler(this.btn_DO7_Click);
			this.btn_DO6.Location = new System.Drawing.Point(273, 245);
			this.btn_DO6.Name = "btn_DO6";
			this.btn_DO6.Size = new System.Drawing.Size(27, 23);
			this.btn_DO6.TabIndex = 91;
			this.btn_DO6.Text = "on";
			this.btn_DO6.Click += new System.EventHandler(this.btn_DO6_Click);
			this.btn_DO5.Location = new System.Drawing.Point(233, 245);
			this.btn_DO5.Name = "btn_DO5";
			this.btn_DO5.Size = new System.Drawing.Size(27, 23);
			this.btn_DO5.TabIndex = 90;
			this.btn_DO5.Text = "on";
			this.btn_DO5.Click += new System.EventHandler(this.btn_DO5_Click);
			this.btn_DO4.Location = new System.Drawing.Point(193, 245);
			this.btn_DO4.Name = "btn_DO4";
			this.btn_DO4.Size = new System.Drawing.Size(27, 23);
			this.btn_DO4.TabIndex = 89;
			this.btn_DO4.Text = "on";
			this.btn_DO4.Click += new System.EventHandler(this.btn_DO4_Click);
			this.btn_DO3.Location = new System.Drawing.Point(153, 245);
			this.btn_DO3.Name = "btn_DO3";
			this.btn_DO3.Size = new System.Drawing.Size(27, 23);
			this.btn_DO3.TabIndex = 88;
			this.btn_DO3.Text = "on";
			this.btn_DO3.Click += new System.EventHandler(this.btn_DO3_Click);
			this.btn_DO2.Location = new System.Drawing.Point(113, 245);
			this.btn_DO2.Name = "btn_DO2";
			this.btn_DO2.Size = new System.Drawing.Size(27, 23);
			this.btn_DO2.TabIndex = 87;
			this.btn_DO2.Text = "on";
			this.btn_DO2.Click += new System.EventHandler(this.btn_DO2_Click);
			this.btn_DO1.Location = new System.Drawing.Point(73, 245);
			this.btn_DO1.Name = "btn_DO1";
			this.btn_DO1.Size = new System.Drawing.Size(27, 23);
			this.btn_DO1.TabIndex = 86;
			this.btn_DO1.Text = "on";
			this.btn_DO1.Click += new System.EventHandler(this.btn_DO1_Click);
			this.btn_DO0.Location = new System.Drawing.Point(33, 245);
			this.btn_DO0.Name = "btn_DO0";
			this.btn_DO0.Size = new System.Drawing.Size(27, 23);
			this.btn_DO0.TabIndex = 85;
			this.btn_DO0.Text = "on";
			this.btn_DO0.Click += new System.EventHandler(this.btn_DO0_Click);
			this.label19.Location = new System.Drawing.Point(316, 231);
			this.label19.Name = "label19";
			this.label19.Size = new System.Drawing.Size(26, 15);
			this.label19.Text = "DO7";
			this.label18.Location = new System.Drawing.Point(276, 231);
			this.label18.Name = "label18";
			this.label18.Size = new System.Drawing.Size(26, 15);
			this.label18.Text = "DO6";
			this.label17.Location = new System.Drawing.Point(236, 231);
			this.label17.Name = "label17";
			this.label17.Size = new System.Drawing.Size(26, 15);
			this.label17.Text = "DO5";
			this.label16.Location = new System.Drawing.Point(196, 231);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(26, 15);
			this.label16.Text = "DO4";
			this.label15.Location = new System.Drawing.Point(156, 231);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(26, 15);
			this.label15.Text = "DO3";
			this.label14.Location = new System.Drawing.Point(118, 231);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(26, 15);
			this.label14.Text = "DO2";
			this.label13.Location = new System.Drawing.Point(76, 231);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(26, 15);
			this.label13.Text = "DO1";
			this.label12.Location = new System.Drawing.Point(36, 231);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(26, 15);
			this.label12.Text = "DO0";
			this.label9.Location = new System.Drawing.Point(18, 21);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(64, 15);
			this.label9.Text = "Digital Input";
			this.dataGridView2.BackgroundColor = System.Drawing.Color.FromArgb(((System.Byte)(128)), ((System.Byte)(128)), ((System.Byte)(128)));
			this.dataGridView2.Location = new System.Drawing.Point(12, 36);
			this.dataGridView2.Name = "dataGridView2";
			this.dataGridView2.Size = new System.Drawing.Size(370, 162);
			this.dataGridView2.TabIndex = 74;
			this.Btn_SendStopMsg.Location = new System.Drawing.Point(222, 9);
			this.Btn_SendStopMsg.Name = "Btn_SendStopMsg";
			this.Btn_SendStopMsg.Size = new System.Drawing.Size(107, 21);
			this.Btn_SendStopMsg.TabIndex = 73;
			this.Btn_SendStopMsg.Text = "Stop DI";
			this.Btn_SendStopMsg.Click += new System.EventHandler(this.Btn_SendStopMsg_Click);
			this.Btn_SendCANMsg.Location = new System.Drawing.Point(98, 9);
			this.Btn_SendCANMsg.Name = "Btn_SendCANMsg";
			this.Btn_SendCANMsg.Size = new System.Drawing.Size(99, 21);
			this.Btn_SendCANMsg.TabIndex = 70;
			this.Btn_SendCANMsg.Text = "Start DI";
			this.Btn_SendCANMsg.Click += new System.EventHandler(this.Btn_SendCANMsg_Click);
			this.label8.Location = new System.Drawing.Point(18, 210);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(71, 15);
			this.label8.Text = "Digital Output";
			this.get_status.Location = new System.Drawing.Point(98, 205);
			this.get_status.Name = "get_status";
			this.get_status.Size = new System.Drawing.Size(99, 23);
			this.get_status.TabIndex = 94;
			this.get_status.Text = "Get ouput status";
			this.get_status.Click += new System.EventHandler(this.get_status_Click);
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
			this.Name = "CAN2054";
			this.Text = "Demo";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.CAN2054_Paint);
			this.ResumeLayout(false);
			
			g = System.Drawing.Graphics.FromImage(img);
      		g.Clear(System.Drawing.Color.White);
		}
		
		void Btn_SendCANMsg_Click(object sender, System.EventArgs e)
		{
            ushort index;
        	byte subindex;
            UInt16 rdlen;
            
        	byte []data=new byte[100];       	
        	byte []writedata=new byte[4];        	            
            
            // Writes the TPDO1 event timer (object 0x1800, subindex 5) so the module sends its
            // input state periodically. Only the two meaningful bytes below are written.
            index=0x1800;
			subindex=0x05;
            ushort tdlen=0x02;   
       
        	writedata[0]=232;
			writedata[1]=3;
			writedata[2]=0;
			writedata[3]=0;
            
        	// The result is not checked; the grid and timer start whether or not the module
        	// accepted the value.
        	MForm.API.SDOWriteData(MForm.API.NodeNo,index,subindex,tdlen,writedata,out  rdlen, data);

			// Reset drops the columns and rows of any earlier run; without it a second Start would
			// add DI0 again and the column collection would throw DuplicateNameException.
			table.Reset();

			// Eight Int32 columns DI0 to DI7 follow, one per input bit; the tick fills them by
			// these names, so a renamed column breaks the tick.
			column=new DataColumn();
			column.DataType=System.Type.GetType("System.Int32");
			column.ColumnName="DI0";
			column.AutoIncrement=false;
			column.Caption="DI0";
			column.ReadOnly=false;
			column.Unique=false;
			table.Columns.Add(column);
			 	
			column=new DataColumn();
			column.DataType=System.Type.GetType("System.Int32");
			column.ColumnName="DI1";
			column.AutoIncrement=false;
			column.Caption="DI1";
			column.ReadOnly=false;
			column.Unique=false;
			table.Columns.Add(column);

			column=new DataColumn();
			column.DataType=System.Type.GetType("System.Int32");
			column.ColumnName="DI2";
			column.AutoIncrement=false;
			column.Caption="DI2";
			column.ReadOnly=false;
			column.Unique=false;
			table.Columns.Add(column);
			
			column=new DataColumn();
			column.DataType=System.Type.GetType("System.Int32");
			column.ColumnName="DI3";
			column.AutoIncrement=false;
			column.Caption="DI3";
			column.ReadOnly=false;
			column.Unique=false;
			table.Columns.Add(column);
			
			column=new DataColumn();
			column.DataType=System.Type.GetType("System.Int32");
			column.ColumnName="DI4";
			column.AutoIncrement=false;
			column.Caption="DI4";
			column.ReadOnly=false;
			column.Unique=false;
			table.Columns.Add(column);
			
			column=new DataColumn();
			column.DataType=System.Type.GetType("System.Int32");
			column.ColumnName="DI5";
			column.AutoIncrement=false;
			column.Caption="DI5";
			column.ReadOnly=false;
			column.Unique=false;
			table.Columns.Add(column);
			
			column=new DataColumn();
			column.DataType=System.Type.GetType("System.Int32");
			column.ColumnName="DI6";
			column.AutoIncrement=false;
			column.Caption="DI6";
			column.ReadOnly=false;
			column.Unique=false;
			table.Columns.Add(column);
			
			column=new DataColumn();
			column.DataType=System.Type.GetType("System.Int32");
			column.ColumnName="DI7";
			column.AutoIncrement=false;
			column.Caption="DI7";
			column.ReadOnly=false;
			column.Unique=false;
			table.Columns.Add(column);
			
			
			
			// The view shows current rows only and is rebound on each Start because Reset replaced
			// the schema.
			DataView view=new DataView(table);
			view.RowStateFilter=DataViewRowState.CurrentRows;
			dataGridView2.DataSource=view;
			
  			// Enabled last, after the columns exist, because every tick writes into them by name.
  			timer2.Enabled = true;
			
		}
		
		/// <summary>
		/// Paints one 15 by 15 LED at (x, y) in img, green-yellow for true and gray for false, then
		/// refreshes pictureBox1 so the change shows once Paint has assigned img to it.
		/// </summary>
		private void drawLed(int x,int y,bool a)
		{
            SolidBrush MyBrush;
			if(a==true)
			{
				MyBrush = new SolidBrush(Color.GreenYellow);
			}else{
				MyBrush = new SolidBrush(Color.Gray);
			}
			g.FillEllipse(MyBrush,x,y,15,15);
			MyBrush.Dispose();
			pictureBox1.Refresh();
		}
			
		private void timer2_Tick(object sender, EventArgs e)
		{
            ushort r;
			ushort frame_id,node_id;
			byte isnew,len;
			byte [] CANdata = new byte[8];
			// The node here comes from the selected tree node's Tag, not from MForm.API.NodeNo
			// that the SDO calls use.
			node_id = ((NodeArray)MForm.AllTree.SelectedNode.Tag).NodeNo;
			
			int[] data_bit = new int[8];
			
			// 0x180 plus the node number is the default CANopen identifier of the first transmit
			// PDO; node 5 gives 0x185.
			frame_id=(ushort)(0x180+node_id);
			r=MForm.API.GetPDOLastData(frame_id,out isnew,out len,CANdata);
			
			// A nonzero return or no new frame means no frame is available yet. The tick then adds
			// no row, so the grid only grows when data arrives.
			if(r==APIClass._00_CPM_NoError && isnew!=0)
			{				
			
			// Only CANdata[0] is decoded; bit i is masked and shifted down to 0 or 1, so 0x05
			// gives the row 1,0,1,0,0,0,0,0.
			for(int i=0;i<8;i++)
			{				
                data_bit[i]=( CANdata[0] & (1<<i))>>i;
            }
						
			row=table.NewRow();
			row["DI0"]=data_bit[0];
			row["DI1"]=data_bit[1];
			row["DI2"]=data_bit[2];
			row["DI3"]=data_bit[3];
			row["DI4"]=data_bit[4];
			row["DI5"]=data_bit[5];
			row["DI6"]=data_bit[6];
			row["DI7"]=data_bit[7];
			
			// Rows are only ever added; the table grows while the timer runs and is emptied only
			// by the next Start's Reset.
			table.Rows.Add(row);

			// Moves the grid's cursor to the newest row so the latest reading stays in view.
			dataGridView2.CurrentRowIndex=table.Rows.Count-1;
	
			}
				
		}

		/// <summary>
		/// Writes zero to the same 0x1800 subindex 5 entry that Start set, then stops polling; rows
		/// already collected stay in the grid.
		/// </summary>
		void Btn_SendStopMsg_Click(object sender, System.EventArgs e)
		{
			ushort index;
        	byte subindex;
            UInt16 rdlen;
            
        	byte []data=new byte[100];       	
        	byte []writedata=new byte[4];        	            
            
            index=0x1800;
			subindex=0x5;
            ushort tdlen=0x02;   
            
        	writedata[0]=0;
			writedata[1]=0;
			writedata[2]=0;
			writedata[3]=0;
            
        	// The result is not checked, so the timer stops even if the module refused the write.
        	MForm.API.SDOWriteData(MForm.API.NodeNo,index,subindex,tdlen,writedata,out  rdlen, data);

			timer2.Enabled = false;
		}
		
		public void DO_Status()
		{
			ushort index;
        	byte subindex;
        	uint dummy;
			byte[] data=new byte[100];       	
				
			index = 0x6200;
			subindex = 0x1;
				
			// Only the first byte is kept, and only from a read that succeeded. DO_data is the
			// cached output image that every toggle button modifies and writes back.
			if(MForm.API.SDOReadData(MForm.API.NodeNo,index,subindex,out dummy,data)==APIClass._00_CPM_NoError)
			{
				DO_data = data[0];
			}

			// Each bit is tested in turn: a set bit lights its LED and labels its button "off",
			// the action a click would take. For DO_data 0x09, DO0 and DO3 are lit and read "off"
			// and the rest read "on"; LED x positions step by 40 like the buttons.
			if((DO_data & 0x01)==0x01)
			{
				btn_DO0.Text="off";
				drawLed(23,10,true);
			}else{
				btn_DO0.Text="on";
				drawLed(23,10,false);
			}
			
			if((DO_data & 0x02)==0x02)
			{
				btn_DO1.Text="off";
				drawLed(63,10,true);
			}else{
				btn_DO1.Text="on";
				drawLed(63,10,false);
			}
			
			if((DO_data & 0x04)==0x04)
			{
				btn_DO2.Text="off";
				drawLed(103,10,true);
			}else{
				btn_DO2.Text="on";
				drawLed(103,10,false);
			}
			
			if((DO_data & 0x08)==0x08)
			{
				btn_DO3.Text="off";
				drawLed(143,10,true);
			}else{
				btn_DO3.Text="on";
				drawLed(143,10,false);
			}
			
			if((DO_data & 0x10)==0x10)
			{
				btn_DO4.Text="off";
				drawLed(183,10,true);
			}else{
				btn_DO4.Text="on";
				drawLed(183,10,false);
			}
			
			if((DO_data & 0x20)==0x20)
			{
				btn_DO5.Text="off";
				drawLed(223,10,true);
			}else{
				btn_DO5.Text="on";
				drawLed(223,10,false);
			}
			
			if((DO_data & 0x40)==0x40)
			{
				btn_DO6.Text="off";
				drawLed(263,10,true);
			}else{
				btn_DO6.Text="on";
				drawLed(263,10,false);
			}
			
			if((DO_data & 0x80)==0x80)
			{
				btn_DO7.Text="off";
				drawLed(303,10,true);
			}else
			{
				btn_DO7.Text="on";
				drawLed(303,10,false);
			}
			
        }

		/// <summary>
		/// The button text tracks the state: "on" means the output is off now, so a click sets bit
		/// 0, otherwise mask 0xfe clears it. LED and label change before the write is sent.
		/// </summary>
		private void btn_DO0_Click(object sender, System.EventArgs e)
		{
			ushort index;
        	byte subindex;
            UInt16 rdlen;
            
        	byte []data=new byte[100];       	
        	byte []writedata=new byte[4];    
    
			if(btn_DO0.Text=="on")
			{
				DO_data = DO_data | (0x01);
				drawLed(23,10,true);
				btn_DO0.Text="off";
			}else{
				DO_data = DO_data & (0xfe);
				drawLed(23,10,false);
				btn_DO0.Text="on";
			}
			
			index = 0x6200;
			subindex = 0x1;
            // One byte is written, unlike the two-byte timer write.
            ushort tdlen=0x1;   
       
        	// The whole byte goes out, so the write also repeats the cached state of the other
        	// seven outputs.
        	writedata[0]=(byte)DO_data;
			writedata[1]=0;
			writedata[2]=0;
			writedata[3]=0;
            
        	if (MForm.API.SDOWriteData(MForm.API.NodeNo,index,subindex,tdlen,writedata,out  rdlen, data) != APIClass._00_CPM_NoError)
			{
				// The module did not take the write: the bit goes back and the page shows the
				// module's outputs again.
				DO_data ^= 0x01;
				// If this read succeeds it replaces DO_data with the module's value; if it fails
				// too, the restored cache drives the display.
				DO_Status();
			}
        	

		}
        	
		/// <summary>
		/// Same steps as btn_DO0_Click for bit 1: 0x02 to set, 0xfd to clear, LED at x 63.
		/// </summary>
		private void btn_DO1_Click(object sender, System.EventArgs e)
		{
			ushort index;
        	byte subindex;
            UInt16 rdlen;
            
        	byte []data=new byte[100];       	
        	byte []writedata=new byte[4]; 
  
			if(btn_DO1.Text=="on")
			{
				DO_data = DO_data | (0x02);
				drawLed(63,10,true);
				btn_DO1.Text="off";
			}else{
				DO_data = DO_data & (0xfd);
				drawLed(63,10,false);
				btn_DO1.Text="on";
			}
			
			index = 0x6200;
			subindex = 0x1;
            ushort tdlen=0x1;   
       
        	writedata[0]=(byte)DO_data;
			writedata[1]=0;
			writedata[2]=0;
			writedata[3]=0;
            
        	if (MForm.API.SDOWriteData(MForm.API.NodeNo,index,subindex,tdlen,writedata,out  rdlen, data) != APIClass._00_CPM_NoError)
			{
				DO_data ^= 0x02;
				DO_Status();
			}
		}

		/// <summary>
		/// Bit 2: 0x04 to set, 0xfb to clear, LED at x 103.
		/// </summary>
		private void btn_DO2_Click(object sender, System.EventArgs e)
		{
			ushort index;
        	byte subindex;
            UInt16 rdlen;
            
        	byte []data=new byte[100];       	
        	byte []writedata=new byte[4]; 
  
			if(btn_DO2.Text=="on")
			{
				DO_data = DO_data | (0x04);
				drawLed(103,10,true);
				btn_DO2.Text="off";
			}else{
				DO_data = DO_data & (0xfb);
				drawLed(103,10,false);
				btn_DO2.Text="on";
			}
			
			index = 0x6200;
			subindex = 0x1;
            ushort tdlen=0x1;   
       
        	writedata[0]=(byte)DO_data;
			writedata[1]=0;
			writedata[2]=0;
			writedata[3]=0;
            
        	if (MForm.API.SDOWriteData(MForm.API.NodeNo,index,subindex,tdlen,writedata,out  rdlen, data) != APIClass._00_CPM_NoError)
			{
				DO_data ^= 0x04;
				DO_Status();
			}
		}

		private void btn_DO3_Click(object sender, System.EventArgs e)
		{
			ushort index;
        	byte subindex;
            UInt16 rdlen;
            
        	byte []data=new byte[100];       	
        	byte []writedata=new byte[4]; 
  
			if(btn_DO3.Text=="on")
			{
				DO_data = DO_data | (0x08);
				drawLed(143,10,true);
				btn_DO3.Text="off";
			}else{
				DO_data = DO_data & (0xf7);
				drawLed(143,10,false);
				btn_DO3.Text="on";
			}
			
			index = 0x6200;
			subindex = 0x1;
            ushort tdlen=0x1;   
       
        	writedata[0]=(byte)DO_data;
			writedata[1]=0;
			writedata[2]=0;
			writedata[3]=0;
            
        	if (MForm.API.SDOWriteData(MForm.API.NodeNo,index,subindex,tdlen,writedata,out  rdlen, data) != APIClass._00_CPM_NoError)
			{
				DO_data ^= 0x08;
				DO_Status();
			}
		}

		/// <summary>
		/// Bit 4: 0x10 to set, 0xef to clear, LED at x 183.
		/// </summary>
		private void btn_DO4_Click(object sender, System.EventArgs e)
		{
			ushort index;
        	byte subindex;
            UInt16 rdlen;
            
        	byte []data=new byte[100];       	
        	byte []writedata=new byte[4]; 
 
			if(btn_DO4.Text=="on")
			{
				DO_data = DO_data | (0x10);
				drawLed(183,10,true);
				btn_DO4.Text="off";
			}else{
				DO_data = DO_data & (0xef);
				drawLed(183,10,false);
				btn_DO4.Text="on";
			}
			
			index = 0x6200;
			subindex = 0x1;
            ushort tdlen=0x1;   
       
        	writedata[0]=(byte)DO_data;
			writedata[1]=0;
			writedata[2]=0;
			writedata[3]=0;
            
        	if (MForm.API.SDOWriteData(MForm.API.NodeNo,index,subindex,tdlen,writedata,out  rdlen, data) != APIClass._00_CPM_NoError)
			{
				DO_data ^= 0x10;
				DO_Status();
			}
		}

		private void btn_DO5_Click(object sender, System.EventArgs e)
		{
			ushort index;
        	byte subindex;
            UInt16 rdlen;
            
        	byte []data=new byte[100];       	
        	byte []writedata=new byte[4]; 

			if(btn_DO5.Text=="on")
			{
				DO_data = DO_data | (0x20);
				drawLed(223,10,true);
				btn_DO5.Text="off";
			}else{
				DO_data = DO_data & (0xdf);
				drawLed(223,10,false);
				btn_DO5.Text="on";
			}
			
			index = 0x6200;
			subindex = 0x1;
            ushort tdlen=0x1;   
       
        	writedata[0]=(byte)DO_data;
			writedata[1]=0;
			writedata[2]=0;
			writedata[3]=0;
            
        	if (MForm.API.SDOWriteData(MForm.API.NodeNo,index,subindex,tdlen,writedata,out  rdlen, data) != APIClass._00_CPM_NoError)
			{
				DO_data ^= 0x20;
				DO_Status();
			}
		}

		private void btn_DO6_Click(object sender, System.EventArgs e)
		{
			ushort index;
        	byte subindex;
            UInt16 rdlen;
            
        	byte []data=new byte[100];       	
        	byte []writedata=new byte[4]; 
 
			if(btn_DO6.Text=="on")
			{
				DO_data = DO_data | (0x40);
				drawLed(263,10,true);
				btn_DO6.Text="off";
			}else{
				DO_data = DO_data & (0xbf);
				drawLed(263,10,false);
				btn_DO6.Text="on";
			}
			
			index = 0x6200;
			subindex = 0x1;
            ushort tdlen=0x1;   
       
        	writedata[0]=(byte)DO_data;
			writedata[1]=0;
			writedata[2]=0;
			writedata[3]=0;
            
        	if (MForm.API.SDOWriteData(MForm.API.NodeNo,index,subindex,tdlen,writedata,out  rdlen, data) != APIClass._00_CPM_NoError)
			{
				DO_data ^= 0x40;
				DO_Status();
			}
		}

		/// <summary>
		/// Bit 7: 0x80 to set, 0x7f to clear, LED at x 303, the last slot.
		/// </summary>
		private void btn_DO7_Click(object sender, System.EventArgs e)
		{
			ushort index;
        	byte subindex;
            UInt16 rdlen;
            
        	byte []data=new byte[100];       	
        	byte []writedata=new byte[4]; 

			if(btn_DO7.Text=="on")
			{
				DO_data = DO_data | (0x80);
				drawLed(303,10,true);
				this.btn_DO7.Text="off";
			}else{
				DO_data = DO_data & (0x7f);
				drawLed(303,10,false);
				btn_DO7.Text="on";
			}
			
			index = 0x6200;
			subindex = 0x1;
            ushort tdlen=0x1;   
       
        	writedata[0]=(byte)DO_data;
			writedata[1]=0;
			writedata[2]=0;
			writedata[3]=0;
            
        	if (MForm.API.SDOWriteData(MForm.API.NodeNo,index,subindex,tdlen,writedata,out  rdlen, data) != APIClass._00_CPM_NoError)
			{
				DO_data ^= 0x80;
				DO_Status();
			}
		
		}

		/// <summary>
		/// Rereads the outputs from the module; a successful read replaces whatever DO_data held.
		/// </summary>
		private void get_status_Click(object sender, System.EventArgs e)
		{
			DO_Status();
		}
		
		/// <summary>
		/// Assigns img as the picture box's image; drawLed only refreshes, so LEDs drawn before the
		/// first Paint appear once this runs, and later drawing into the same bitmap shows on each
		/// refresh.
		/// </summary>
		private void CAN2054_Paint(object sender, System.Windows.Forms.PaintEventArgs e) {
		pictureBox1.Image=img;
		}
	}
}
