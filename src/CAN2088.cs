namespace CPMUtility
{
    /// <summary>
    /// Tab page for an 8-channel PWM output module: CAN2057's page with one row of eight outputs,
    /// PWM0..PWM7, the bits of object 0x6200 sub 1.
    /// </summary>
    internal class CAN2088 : CAN2057
    {
        public CAN2088(CPMUtility main_form) : base(main_form, 8)
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // pictureBox1: one row of lamps
            // 
            this.pictureBox1.Location = new System.Drawing.Point(12, 110);
            this.pictureBox1.Size = new System.Drawing.Size(370, 46);
            // 
            // label8
            // 
            this.label8.Text = "PWM Output";
            // 
            // label_DO0..label_DO7: PWM0..PWM7 over the buttons
            // 
            for (int i = 0; i < 8; i++)
            {
                this.label_DO[i].Location = new System.Drawing.Point(33 + 40 * i, 56);
                this.label_DO[i].Size = new System.Drawing.Size(36, 15);
                this.label_DO[i].Text = "PWM" + i;
            }
            this.ResumeLayout(false);
        }
    }
}
