using System;
using System.Windows.Forms;

namespace evlalix
{
    public class Form1 : Form
    {
        /// <summary>
        /// The worker is created with the window, started in Form1_Load and stopped in
        /// Form1_FormClosing.
        /// </summary>
        private evlalix _app = new evlalix();
        private System.ComponentModel.IContainer components;
        private Label label1;
        private Timer timer1;

        public Form1()
        {
            InitializeComponent();
        }
        // --------------------------------------------------------
        private void Form1_Load(object sender, EventArgs e)
        {
            _app.Start();
        }
        // --------------------------------------------------------
        private void timer1_Tick(object sender, EventArgs e)
        {
            // The worker reads evlalix.ini on its own thread, so the window follows it each tick.
            string text = "Files processed: " + INI.CFG.Counter;
            // TimeInGUI is compared as the string "1"; any other value leaves the start time out
            // of the label.
            if (INI.CFG.TimeInGUI == "1")
            {
                text = text + "\nStarted: " + INI.CFG.StartTime;
            }
            label1.Text = text;
            // This is set on every tick (1000 ms interval), so a changed OnTop value takes effect
            // within about a second.
            this.TopMost = INI.CFG.OnTop == 1;
        }
        // --------------------------------------------------------
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stops the worker before the window goes away.
            _app.Stop();
        }
        // --------------------------------------------------------
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            } // if
            base.Dispose(disposing);
        }
        // --------------------------------------------------------
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label1 = new Label();
            this.timer1 = new Timer(this.components);
            this.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 12);
            this.label1.Name = "label1";
            this.timer1.Interval = 1000;
            this.timer1.Enabled = true;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            this.ClientSize = new System.Drawing.Size(320, 60);
            this.Controls.Add(this.label1);
            this.Name = "Form1";
            this.Text = INI.CFG.Version;
            this.Load += new EventHandler(this.Form1_Load);
            this.FormClosing += new FormClosingEventHandler(this.Form1_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
