namespace GarlaRen
{
    partial class GrafoveOkno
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
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GrafoveOkno));
            this.chrt = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.kontejner = new System.Windows.Forms.SplitContainer();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnAutoCut = new System.Windows.Forms.Button();
            this.btnAll = new System.Windows.Forms.Button();
            this.btnCut = new System.Windows.Forms.Button();
            this.numEnd = new System.Windows.Forms.NumericUpDown();
            this.numBeg = new System.Windows.Forms.NumericUpDown();
            this.labUpto = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.chrt)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kontejner)).BeginInit();
            this.kontejner.Panel1.SuspendLayout();
            this.kontejner.Panel2.SuspendLayout();
            this.kontejner.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numEnd)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numBeg)).BeginInit();
            this.SuspendLayout();
            // 
            // chrt
            // 
            chartArea1.Name = "ChartArea1";
            this.chrt.ChartAreas.Add(chartArea1);
            this.chrt.Dock = System.Windows.Forms.DockStyle.Fill;
            legend1.Name = "Legend1";
            this.chrt.Legends.Add(legend1);
            this.chrt.Location = new System.Drawing.Point(0, 0);
            this.chrt.Name = "chrt";
            series1.ChartArea = "ChartArea1";
            series1.Legend = "Legend1";
            series1.Name = "Series1";
            this.chrt.Series.Add(series1);
            this.chrt.Size = new System.Drawing.Size(794, 366);
            this.chrt.TabIndex = 0;
            // 
            // kontejner
            // 
            this.kontejner.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kontejner.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.kontejner.IsSplitterFixed = true;
            this.kontejner.Location = new System.Drawing.Point(0, 0);
            this.kontejner.Name = "kontejner";
            this.kontejner.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // kontejner.Panel1
            // 
            this.kontejner.Panel1.Controls.Add(this.labUpto);
            this.kontejner.Panel1.Controls.Add(this.numBeg);
            this.kontejner.Panel1.Controls.Add(this.numEnd);
            this.kontejner.Panel1.Controls.Add(this.btnCut);
            this.kontejner.Panel1.Controls.Add(this.btnAll);
            this.kontejner.Panel1.Controls.Add(this.btnAutoCut);
            this.kontejner.Panel1.Controls.Add(this.btnSave);
            this.kontejner.Panel1MinSize = 48;
            // 
            // kontejner.Panel2
            // 
            this.kontejner.Panel2.Controls.Add(this.chrt);
            this.kontejner.Panel2MinSize = 125;
            this.kontejner.Size = new System.Drawing.Size(794, 418);
            this.kontejner.SplitterDistance = 48;
            this.kontejner.TabIndex = 1;
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(27, 13);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 0;
            this.btnSave.Text = "Uložit";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnAutoCut
            // 
            this.btnAutoCut.Location = new System.Drawing.Point(126, 13);
            this.btnAutoCut.Name = "btnAutoCut";
            this.btnAutoCut.Size = new System.Drawing.Size(111, 23);
            this.btnAutoCut.TabIndex = 1;
            this.btnAutoCut.Text = "Automaticky ořezat";
            this.btnAutoCut.UseVisualStyleBackColor = true;
            this.btnAutoCut.Click += new System.EventHandler(this.btnAutoCut_Click);
            // 
            // btnAll
            // 
            this.btnAll.Location = new System.Drawing.Point(258, 13);
            this.btnAll.Name = "btnAll";
            this.btnAll.Size = new System.Drawing.Size(91, 23);
            this.btnAll.TabIndex = 2;
            this.btnAll.Text = "Celý průběh";
            this.btnAll.UseVisualStyleBackColor = true;
            this.btnAll.Click += new System.EventHandler(this.btnAll_Click);
            // 
            // btnCut
            // 
            this.btnCut.Location = new System.Drawing.Point(670, 13);
            this.btnCut.Name = "btnCut";
            this.btnCut.Size = new System.Drawing.Size(75, 23);
            this.btnCut.TabIndex = 3;
            this.btnCut.Text = "Ořezat";
            this.btnCut.UseVisualStyleBackColor = true;
            this.btnCut.Click += new System.EventHandler(this.btnCut_Click);
            // 
            // numEnd
            // 
            this.numEnd.Location = new System.Drawing.Point(554, 16);
            this.numEnd.Name = "numEnd";
            this.numEnd.Size = new System.Drawing.Size(93, 20);
            this.numEnd.TabIndex = 4;
            this.numEnd.ValueChanged += new System.EventHandler(this.numEnd_ValueChanged);
            // 
            // numBeg
            // 
            this.numBeg.Location = new System.Drawing.Point(431, 16);
            this.numBeg.Name = "numBeg";
            this.numBeg.Size = new System.Drawing.Size(93, 20);
            this.numBeg.TabIndex = 5;
            this.numBeg.ValueChanged += new System.EventHandler(this.numBeg_ValueChanged);
            // 
            // labUpto
            // 
            this.labUpto.AutoSize = true;
            this.labUpto.Location = new System.Drawing.Point(530, 18);
            this.labUpto.Name = "labUpto";
            this.labUpto.Size = new System.Drawing.Size(18, 13);
            this.labUpto.TabIndex = 6;
            this.labUpto.Text = "až";
            // 
            // GrafoveOkno
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(794, 418);
            this.Controls.Add(this.kontejner);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "GrafoveOkno";
            this.Text = "Graf";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.GrafoveOkno_FormClosing);
            this.Load += new System.EventHandler(this.GrafoveOkno_Load);
            ((System.ComponentModel.ISupportInitialize)(this.chrt)).EndInit();
            this.kontejner.Panel1.ResumeLayout(false);
            this.kontejner.Panel1.PerformLayout();
            this.kontejner.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kontejner)).EndInit();
            this.kontejner.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numEnd)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numBeg)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataVisualization.Charting.Chart chrt;
        private System.Windows.Forms.SplitContainer kontejner;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnAutoCut;
        private System.Windows.Forms.Button btnAll;
        private System.Windows.Forms.Label labUpto;
        private System.Windows.Forms.NumericUpDown numBeg;
        private System.Windows.Forms.NumericUpDown numEnd;
        private System.Windows.Forms.Button btnCut;
        private bool valChangeLock = false;
    }
}
