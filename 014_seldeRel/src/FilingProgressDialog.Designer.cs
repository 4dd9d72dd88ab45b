namespace seldeRel
{
    partial class FilingProgressDialog
    {
        dalveMex.RECT m_oRect;
        bool m_bDrag = false;
        private bool m_bClose = false;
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
  
        /// <summary>
        /// the progress dialog construction, this interface is responsible for receiving showing progress UI when filing.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_idFilingText = new System.Windows.Forms.Label();
            this.m_idClose = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_idFilingText
            // 
            this.m_idFilingText.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_idFilingText.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_idFilingText.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.m_idFilingText.Location = new System.Drawing.Point(6, 7);
            this.m_idFilingText.Name = "m_idFilingText";
            this.m_idFilingText.Size = new System.Drawing.Size(331, 34);
            this.m_idFilingText.TabIndex = 0;
            this.m_idFilingText.Text = "Filing Progress:";
            // 
            // m_idClose
            // 
            this.m_idClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_idClose.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.m_idClose.Location = new System.Drawing.Point(361, -1);
            this.m_idClose.Name = "m_idClose";
            this.m_idClose.Size = new System.Drawing.Size(35, 30);
            this.m_idClose.TabIndex = 1;
            this.m_idClose.Text = "X";
            this.m_idClose.Click += new System.EventHandler(this.m_idClose_Click);
            // 
            // FilingProgressDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.HotTrack;
            this.ClientSize = new System.Drawing.Size(390, 51);
            this.Controls.Add(this.m_idClose);
            this.Controls.Add(this.m_idFilingText);
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FilingProgressDialog";
            this.ShowIcon = false;
            this.Text = "Filing Progress Dialog";
            this.TopMost = true;
            this.TransparencyKey = System.Drawing.Color.Magenta;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Label m_idFilingText;
        private System.Windows.Forms.Label m_idClose;
    }
}
