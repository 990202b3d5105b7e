namespace ELVAZO.NetworkClient.WindowsFormsView.Chart {
    partial class ChartControl {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
            this.chChart = new System.Windows.Forms.DataVisualization.Charting.Chart();
            ((System.ComponentModel.ISupportInitialize)(this.chChart)).BeginInit();
            this.SuspendLayout();
            // 
            // chChart
            // 
            this.chChart.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            chartArea1.Name = "ChartArea1";
            this.chChart.ChartAreas.Add(chartArea1);
            legend1.Name = "Legend1";
            this.chChart.Legends.Add(legend1);
            this.chChart.Location = new System.Drawing.Point(1, 1);
            this.chChart.Name = "chChart";
            series1.ChartArea = "ChartArea1";
            series1.Legend = "Legend1";
            series1.Name = "Series1";
            this.chChart.Series.Add(series1);
            this.chChart.Size = new System.Drawing.Size(148, 148);
            this.chChart.TabIndex = 0;
            this.chChart.Text = "chart1";
            this.chChart.Enter += new System.EventHandler(this.chChart_Enter);
            this.chChart.Leave += new System.EventHandler(this.chChart_Leave);
            this.chChart.MouseClick += new System.Windows.Forms.MouseEventHandler(this.chChart_MouseClick);
            this.chChart.MouseDown += new System.Windows.Forms.MouseEventHandler(this.chChart_MouseDown);
            // 
            // ucChart
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.chChart);
            this.Name = "ucChart";
            this.Enter += new System.EventHandler(this.ucChart_Enter);
            this.Leave += new System.EventHandler(this.ucChart_Leave);
            ((System.ComponentModel.ISupportInitialize)(this.chChart)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataVisualization.Charting.Chart chChart;


    }
}
