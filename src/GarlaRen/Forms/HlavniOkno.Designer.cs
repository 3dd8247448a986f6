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
            this.ovladani = new System.Windows.Forms.Panel();
            this.labNazev = new System.Windows.Forms.Label();
            this.txtNazev = new System.Windows.Forms.TextBox();
            this.btnStart = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.btnUlozit = new System.Windows.Forms.Button();
            this.btnNacist = new System.Windows.Forms.Button();
            this.kontejner = new System.Windows.Forms.SplitContainer();
            this.zalozky = new System.Windows.Forms.TabControl();
            this.txtLog = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.kontejner)).BeginInit();
            this.kontejner.Panel1.SuspendLayout();
            this.kontejner.Panel2.SuspendLayout();
            this.kontejner.SuspendLayout();
            this.ovladani.SuspendLayout();
            this.SuspendLayout();
            // 
            // ovladani
            // 
            this.ovladani.Controls.Add(this.labNazev);
            this.ovladani.Controls.Add(this.txtNazev);
            this.ovladani.Controls.Add(this.btnStart);
            this.ovladani.Controls.Add(this.btnStop);
            this.ovladani.Controls.Add(this.btnUlozit);
            this.ovladani.Controls.Add(this.btnNacist);
            this.ovladani.Dock = System.Windows.Forms.DockStyle.Top;
            this.ovladani.Location = new System.Drawing.Point(0, 0);
            this.ovladani.Name = "ovladani";
            this.ovladani.Size = new System.Drawing.Size(1124, 44);
            this.ovladani.TabIndex = 1;
            // 
            // labNazev
            // 
            this.labNazev.AutoSize = true;
            this.labNazev.Location = new System.Drawing.Point(12, 16);
            this.labNazev.Name = "labNazev";
            this.labNazev.Size = new System.Drawing.Size(84, 13);
            this.labNazev.TabIndex = 0;
            this.labNazev.Text = "Název zkoušky:";
            // 
            // txtNazev
            // 
            this.txtNazev.Location = new System.Drawing.Point(110, 13);
            this.txtNazev.Name = "txtNazev";
            this.txtNazev.Size = new System.Drawing.Size(300, 20);
            this.txtNazev.TabIndex = 1;
            // 
            // btnStart
            // 
            this.btnStart.Location = new System.Drawing.Point(430, 11);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(120, 23);
            this.btnStart.TabIndex = 2;
            this.btnStart.Text = "Spustit zkoušku";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnStop
            // 
            this.btnStop.Location = new System.Drawing.Point(560, 11);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(75, 23);
            this.btnStop.TabIndex = 3;
            this.btnStop.Text = "Stop";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // btnUlozit
            // 
            this.btnUlozit.Location = new System.Drawing.Point(680, 11);
            this.btnUlozit.Name = "btnUlozit";
            this.btnUlozit.Size = new System.Drawing.Size(120, 23);
            this.btnUlozit.TabIndex = 4;
            this.btnUlozit.Text = "Uložit nastavení";
            this.btnUlozit.UseVisualStyleBackColor = true;
            this.btnUlozit.Click += new System.EventHandler(this.btnUlozit_Click);
            // 
            // btnNacist
            // 
            this.btnNacist.Location = new System.Drawing.Point(810, 11);
            this.btnNacist.Name = "btnNacist";
            this.btnNacist.Size = new System.Drawing.Size(120, 23);
            this.btnNacist.TabIndex = 5;
            this.btnNacist.Text = "Načíst nastavení";
            this.btnNacist.UseVisualStyleBackColor = true;
            this.btnNacist.Click += new System.EventHandler(this.btnNacist_Click);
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
            this.ClientSize = new System.Drawing.Size(1124, 605);
            this.Controls.Add(this.kontejner);
            this.Controls.Add(this.ovladani);
            this.Name = "HlavniOkno";
            this.Text = "GarlaRen";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.HlavniOkno_FormClosed);
            this.kontejner.Panel1.ResumeLayout(false);
            this.kontejner.Panel2.ResumeLayout(false);
            this.kontejner.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kontejner)).EndInit();
            this.kontejner.ResumeLayout(false);
            this.ovladani.ResumeLayout(false);
            this.ovladani.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel ovladani;
        private System.Windows.Forms.Label labNazev;
        private System.Windows.Forms.TextBox txtNazev;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Button btnUlozit;
        private System.Windows.Forms.Button btnNacist;
        private System.Windows.Forms.SplitContainer kontejner;
        private System.Windows.Forms.TabControl zalozky;
        private System.Windows.Forms.TextBox txtLog;
    }
}
