using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;

namespace CPMUtility
{
    /// <summary>
    /// Tab page for a 16-channel digital input module. Start and Stop turn the module's timed
    /// input PDO on and off, and each new frame adds a row DI0..DI15 to the grid.
    /// </summary>
    internal class CAN2053 : TabPage
    {
        private CPMUtility MForm;

        private DataTable table = new DataTable("DI");

        private System.Windows.Forms.Timer timer2;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.DataGrid dataGridView2;
        private System.Windows.Forms.Button Btn_SendStopMsg;
        private System.Windows.Forms.Button Btn_SendCANMsg;

        public CAN2053(CPMUtility main_form)
        {
            InitializeComponent();
            MForm = main_form;
        }

        private void InitializeComponent()
        {
            this.timer2 = new System.Windows.Forms.Timer();
            this.label9 = new System.Windows.Forms.Label();
            this.dataGridView2 = new System.Windows.Forms.DataGrid();
            this.Btn_SendStopMsg = new System.Windows.Forms.Button();
            this.Btn_SendCANMsg = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // timer2
            // 
            this.timer2.Interval = 100;
            this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point(18, 21);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(80, 15);
            this.label9.Text = "Digital Input";
            // 
            // dataGridView2
            // 
            this.dataGridView2.BackgroundColor = System.Drawing.Color.FromArgb(128, 128, 128);
            this.dataGridView2.Location = new System.Drawing.Point(12, 36);
            this.dataGridView2.Name = "dataGridView2";
            this.dataGridView2.Size = new System.Drawing.Size(378, 284);
            // The rows are readings only, so the grid is read-only.
            this.dataGridView2.ReadOnly = true;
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
            // CAN2053
            // 
            this.ClientSize = new System.Drawing.Size(402, 330);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.dataGridView2);
            this.Controls.Add(this.Btn_SendStopMsg);
            this.Controls.Add(this.Btn_SendCANMsg);
            this.Name = "CAN2053";
            this.Text = "Demo";
            this.ResumeLayout(false);
        }

        private void Btn_SendCANMsg_Click(object sender, EventArgs e)
        {
            ushort Index;
            byte SubIndex;
            ushort TDLen;
            ushort RDLen;
            byte[] RData = new byte[100];
            byte[] TData = new byte[4];

            // Event timer of TPDO1 (0x1800 sub 5), little-endian E8 03 = 1000 ms: the module
            // sends its inputs once a second.
            Index = 0x1800;
            SubIndex = 0x05;
            TDLen = 2;
            TData[0] = 0xE8;
            TData[1] = 0x03;
            MForm.API.SDOWriteData(MForm.API.NodeNo, Index, SubIndex, TDLen, TData, out RDLen, RData);

            // Reset drops rows and columns, so a second Start does not add the columns twice.
            table.Reset();
            for (int i = 0; i < 16; i++)
            {
                table.Columns.Add(new DataColumn("DI" + i, typeof(int)));
            }

            DataView view = new DataView(table);
            view.RowStateFilter = DataViewRowState.CurrentRows;
            dataGridView2.DataSource = view;

            timer2.Enabled = true;
        }

        private void timer2_Tick(object sender, EventArgs e)
        {
            ushort Ret;
            byte IsNew, DLen;
            byte[] Data = new byte[8];
            ushort NodeNo = ((NodeArray)MForm.AllTree.SelectedNode.Tag).NodeNo;

            // TPDO1 of the node, COB-ID 0x180 + node: DI0..DI7 are the bits of byte 0 and
            // DI8..DI15 the bits of byte 1.
            Ret = MForm.API.GetPDOLastData((ushort)(0x180 + NodeNo), out IsNew, out DLen, Data);
            if (Ret == APIClass._00_CPM_NoError && IsNew != 0)
            {
                DataRow row = table.NewRow();
                for (int i = 0; i < 16; i++)
                {
                    row["DI" + i] = (Data[i / 8] >> (i % 8)) & 0x01;
                }
                table.Rows.Add(row);

                // Keeps the newest row in view.
                dataGridView2.CurrentRowIndex = table.Rows.Count - 1;
            }
        }

        private void Btn_SendStopMsg_Click(object sender, EventArgs e)
        {
            ushort Index;
            byte SubIndex;
            ushort TDLen;
            ushort RDLen;
            byte[] RData = new byte[100];
            byte[] TData = new byte[4];

            // An event timer of 0 stops the timed TPDO1.
            Index = 0x1800;
            SubIndex = 0x05;
            TDLen = 2;
            MForm.API.SDOWriteData(MForm.API.NodeNo, Index, SubIndex, TDLen, TData, out RDLen, RData);

            timer2.Enabled = false;
        }
    }
}
