/*
 * Builds a small About dialog that shows an image from the form's resources beside a text label,
 * then replaces the label's text after layout.
 */
namespace CPMUtility
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public class About : Form
    {
        private System.ComponentModel.IContainer components;
        private PictureBox Pic_LANNOTRA;
        private Label Lab_About;

        protected override void Dispose(bool disposing)
        {
            // Disposes the container only on explicit disposal and when one exists; base disposal
            // always runs afterwards.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(About));
            this.Pic_LANNOTRA = new PictureBox();
            this.Lab_About = new Label();
            base.SuspendLayout();
            this.Pic_LANNOTRA.Image = (Image) resources.GetObject("Pic_LANNOTRA.Image");
            this.Pic_LANNOTRA.Location = new Point(3, 3);
            this.Pic_LANNOTRA.Name = "Pic_LANNOTRA";
            this.Pic_LANNOTRA.Size = new Size(0x65, 0x56);
            this.Pic_LANNOTRA.SizeMode = PictureBoxSizeMode.StretchImage;
            this.Lab_About.Location = new Point(110, 20);
            this.Lab_About.Name = "Lab_About";
            this.Lab_About.Size = new Size(0xed, 0x45);
            this.Lab_About.Text = "CPMUtility Version 2.00\r\nCopyright 2010 by Northwind Instruments Inc.\r\nAll rights are reserved.\r\nWebsit: http://www.northwind-instruments.example/";
            base.AutoScaleDimensions = new SizeF(96f, 96f);
            base.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoScroll = true;
            base.ClientSize = new Size(350, 0x5c);
            base.Controls.Add(this.Lab_About);
            base.Controls.Add(this.Pic_LANNOTRA);
            base.Location = new Point(100, 100);
            base.Name = "About";
            this.Text = "About CPMUtility";
            base.ResumeLayout(false);
        }

        public About()
        {
            this.InitializeComponent();
            // Replaces the text assigned in InitializeComponent, so this string is the one the
            // dialog shows.
            this.Lab_About.Text = "CPMUtility Version V2.30 \nCopyright 2010 by Northwind Instruments Inc.\nAll rights are reserved.\nWebsit: http://www.northwind-instruments.example/";
        }
    }
}
