using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using weldaVo.CloudUtility.iwFilePicker;

namespace dalveMex
{
    partial class iwFilingProgress
    {
        private IContainer components = null;
        private CustomLabelEx m_idTitle;
        private CustomLabelEx m_idText1;
        private CustomLabelEx m_idClose;
        private PictureBox m_idPictureBox;

        private void InitializeComponent()
        {
            this.m_idTitle = new CustomLabelEx();
            this.m_idText1 = new CustomLabelEx();
            this.m_idClose = new CustomLabelEx();
            this.m_idPictureBox = new PictureBox();
            ((ISupportInitialize)(this.m_idPictureBox)).BeginInit();
            this.SuspendLayout();
            //
            // m_idTitle
            //
            this.m_idTitle.BackColor = SystemColors.HotTrack;
            this.m_idTitle.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.m_idTitle.ForeColor = SystemColors.HighlightText;
            this.m_idTitle.ImageAlign = ContentAlignment.MiddleRight;
            this.m_idTitle.Location = new Point(1, 6);
            this.m_idTitle.Name = "m_idTitle";
            this.m_idTitle.Size = new Size(457, 33);
            this.m_idTitle.TabIndex = 0;
            this.m_idTitle.Text = "label1";
            this.m_idTitle.TextAlign = ContentAlignment.MiddleLeft;
            //
            // m_idText1
            //
            this.m_idText1.BackColor = SystemColors.Control;
            this.m_idText1.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.m_idText1.ForeColor = SystemColors.HotTrack;
            this.m_idText1.ImageAlign = ContentAlignment.TopLeft;
            this.m_idText1.Location = new Point(35, 39);
            this.m_idText1.Name = "m_idText1";
            this.m_idText1.Size = new Size(297, 28);
            this.m_idText1.TabIndex = 1;
            this.m_idText1.Text = "label1";
            this.m_idText1.TextAlign = ContentAlignment.MiddleLeft;
            //
            // m_idClose
            //
            this.m_idClose.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.m_idClose.ForeColor = SystemColors.HotTrack;
            this.m_idClose.Location = new Point(373, 39);
            this.m_idClose.Name = "m_idClose";
            this.m_idClose.Size = new Size(85, 28);
            this.m_idClose.TabIndex = 2;
            this.m_idClose.Text = "Close";
            this.m_idClose.TextAlign = ContentAlignment.MiddleCenter;
            this.m_idClose.Click += new System.EventHandler(this.m_idClose_Click);
            //
            // m_idPictureBox
            //
            this.m_idPictureBox.Location = new Point(11, 46);
            this.m_idPictureBox.Name = "m_idPictureBox";
            this.m_idPictureBox.Size = new Size(23, 21);
            this.m_idPictureBox.TabIndex = 3;
            this.m_idPictureBox.TabStop = false;
            //
            // iwFilingProgress
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(470, 79);
            this.ControlBox = false;
            this.Controls.Add(this.m_idPictureBox);
            this.Controls.Add(this.m_idClose);
            this.Controls.Add(this.m_idText1);
            this.Controls.Add(this.m_idTitle);
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "iwFilingProgress";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "iwFilingProgress";
            ((ISupportInitialize)(this.m_idPictureBox)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
