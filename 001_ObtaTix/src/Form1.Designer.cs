namespace ObtaTix
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonSave = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.buttonClose = new System.Windows.Forms.Button();
            this.buttonTakePicture = new System.Windows.Forms.Button();
            this.buttonFocusDown = new System.Windows.Forms.Button();
            this.buttonFocusUp = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(243, 219);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(67, 20);
            this.buttonSave.TabIndex = 18;
            this.buttonSave.Text = "Save";
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.HighlightText;
            this.panel1.Location = new System.Drawing.Point(0, 28);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(320, 185);
            // 
            // buttonClose
            // 
            this.buttonClose.Location = new System.Drawing.Point(271, 2);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(49, 20);
            this.buttonClose.TabIndex = 17;
            this.buttonClose.Text = "Close";
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // buttonTakePicture
            // 
            this.buttonTakePicture.Location = new System.Drawing.Point(2, 219);
            this.buttonTakePicture.Name = "buttonTakePicture";
            this.buttonTakePicture.Size = new System.Drawing.Size(88, 20);
            this.buttonTakePicture.TabIndex = 16;
            this.buttonTakePicture.Text = "Prepare";
            this.buttonTakePicture.Click += new System.EventHandler(this.buttonTakePicture_Click);
            // 
            // buttonFocusDown
            // 
            this.buttonFocusDown.Location = new System.Drawing.Point(169, 219);
            this.buttonFocusDown.Name = "buttonFocusDown";
            this.buttonFocusDown.Size = new System.Drawing.Size(67, 20);
            this.buttonFocusDown.TabIndex = 15;
            this.buttonFocusDown.Text = "Focus -";
            this.buttonFocusDown.Click += new System.EventHandler(this.buttonFocusDown_Click);
            // 
            // buttonFocusUp
            // 
            this.buttonFocusUp.Location = new System.Drawing.Point(96, 219);
            this.buttonFocusUp.Name = "buttonFocusUp";
            this.buttonFocusUp.Size = new System.Drawing.Size(67, 20);
            this.buttonFocusUp.TabIndex = 14;
            this.buttonFocusUp.Text = "Focus +";
            this.buttonFocusUp.Click += new System.EventHandler(this.buttonFocusUp_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(165, 2);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 20);
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(320, 240);
            this.ControlBox = false;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.buttonTakePicture);
            this.Controls.Add(this.buttonFocusDown);
            this.Controls.Add(this.buttonFocusUp);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.Text = "Form1";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button buttonSave;
        /// <summary>
        /// This panel fills the band between the top row (Close, label1) and the bottom button row.
        /// The form has no border or control box, so buttonClose is the on-screen way out.
        /// </summary>
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.Button buttonTakePicture;
        private System.Windows.Forms.Button buttonFocusDown;
        private System.Windows.Forms.Button buttonFocusUp;
        /// <summary>
        /// The interval and first start are set in Form1_Load, and the camera handlers switch it
        /// off and on afterwards.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Label label1;
    }
}
