/*
 * A tab page with one fixed label saying the module is not supported; the constructor lays it out
 * through InitializeComponent.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CPMUtility
{
    /// <summary>
    /// Page shown for a module whose device name has no page of its own.
    /// </summary>
    internal class Not_support : TabPage
    {
        private System.Windows.Forms.Label label1;

        public Not_support()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(18, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(364, 40);
            this.label1.Text = "This module is not supported.";
            // 
            // Not_support
            // 
            this.ClientSize = new System.Drawing.Size(402, 330);
            this.Controls.Add(this.label1);
            this.Name = "Not_support";
            this.Text = "Demo";
            this.ResumeLayout(false);
        }
    }
}
