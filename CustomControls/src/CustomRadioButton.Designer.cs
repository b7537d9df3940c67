namespace CustomControls
{
    partial class CustomRadioButton
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.radioImage = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.radioImage)).BeginInit();
            this.SuspendLayout();
            // 
            // radioButton1
            // 
            this.radioButton1.AutoSize = true;
            this.radioButton1.BackColor = System.Drawing.Color.Transparent;
            this.radioButton1.ForeColor = System.Drawing.Color.White;
            this.radioButton1.Location = new System.Drawing.Point(9, 10);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size(14, 13);
            this.radioButton1.TabIndex = 0;
            this.radioButton1.TabStop = true;
            this.radioButton1.UseVisualStyleBackColor = true;
            this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
            // 
            // radioImage
            // 
            this.radioImage.BackColor = System.Drawing.Color.Transparent;
            this.radioImage.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.radioImage.Cursor = System.Windows.Forms.Cursors.Hand;
            this.radioImage.Image = global::Resource.radio_on;
            this.radioImage.Location = new System.Drawing.Point(3, 3);
            this.radioImage.Name = "radioImage";
            this.radioImage.Size = new System.Drawing.Size(26, 26);
            this.radioImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.radioImage.TabIndex = 0;
            this.radioImage.TabStop = false;
            this.radioImage.Click += new System.EventHandler(this.radioImage_Click);
            // 
            // CustomRadioButton
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.radioImage);
            this.Controls.Add(this.radioButton1);
            this.ForeColor = System.Drawing.Color.Transparent;
            this.Name = "CustomRadioButton";
            this.Size = new System.Drawing.Size(33, 33);
            ((System.ComponentModel.ISupportInitialize)(this.radioImage)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.PictureBox radioImage;
        private System.Windows.Forms.RadioButton radioButton1;
    }
}
