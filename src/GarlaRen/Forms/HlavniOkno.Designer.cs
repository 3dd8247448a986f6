namespace GarlaRen
{
    partial class HlavniOkno
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            this.kontejner = new System.Windows.Forms.SplitContainer();
            this.zalozky = new System.Windows.Forms.TabControl();
            this.txtLog = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.kontejner)).BeginInit();
            this.kontejner.Panel1.SuspendLayout();
            this.kontejner.Panel2.SuspendLayout();
            this.kontejner.SuspendLayout();
            this.SuspendLayout();
            // 
            // kontejner
            // 
            this.kontejner.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kontejner.Location = new System.Drawing.Point(0, 0);
            this.kontejner.Name = "kontejner";
            this.kontejner.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // kontejner.Panel1
            // 
            this.kontejner.Panel1.Controls.Add(this.zalozky);
            // 
            // kontejner.Panel2
            // 
            this.kontejner.Panel2.Controls.Add(this.txtLog);
            this.kontejner.Size = new System.Drawing.Size(1124, 561);
            this.kontejner.SplitterDistance = 400;
            this.kontejner.TabIndex = 0;
            // 
            // zalozky
            // 
            this.zalozky.Dock = System.Windows.Forms.DockStyle.Fill;
            this.zalozky.Location = new System.Drawing.Point(0, 0);
            this.zalozky.Name = "zalozky";
            this.zalozky.SelectedIndex = 0;
            this.zalozky.Size = new System.Drawing.Size(1124, 400);
            this.zalozky.TabIndex = 0;
            this.zalozky.SelectedIndexChanged += new System.EventHandler(this.zalozky_SelectedIndexChanged);
            // 
            // txtLog
            // 
            this.txtLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtLog.Location = new System.Drawing.Point(0, 0);
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtLog.Size = new System.Drawing.Size(1124, 157);
            this.txtLog.TabIndex = 0;
            // 
            // HlavniOkno
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1124, 561);
            this.Controls.Add(this.kontejner);
            this.Name = "HlavniOkno";
            this.Text = "GarlaRen";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.HlavniOkno_FormClosed);
            this.kontejner.Panel1.ResumeLayout(false);
            this.kontejner.Panel2.ResumeLayout(false);
            this.kontejner.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kontejner)).EndInit();
            this.kontejner.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.SplitContainer kontejner;
        private System.Windows.Forms.TabControl zalozky;
        private System.Windows.Forms.TextBox txtLog;
    }
}
