namespace CustomControls
{
	partial class CustomCheckboxSmall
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

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.checkFalseCb1 = new System.Windows.Forms.CheckBox();
            this.checkPb1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.checkPb1)).BeginInit();
            this.SuspendLayout();
            // 
            // checkFalseCb1
            // 
            this.checkFalseCb1.AutoSize = true;
            this.checkFalseCb1.Location = new System.Drawing.Point(4, 4);
            this.checkFalseCb1.Name = "checkFalseCb1";
            this.checkFalseCb1.Size = new System.Drawing.Size(15, 14);
            this.checkFalseCb1.TabIndex = 38;
            this.checkFalseCb1.UseVisualStyleBackColor = true;
            this.checkFalseCb1.CheckedChanged += new System.EventHandler(this.falseCheckBox_CheckedChanged);
            this.checkFalseCb1.GotFocus += new System.EventHandler(this.checkfalse_GotFocus);
            this.checkFalseCb1.LostFocus += new System.EventHandler(this.checkfalse_LostFocus);
            // 
            // checkPb1
            // 
            this.checkPb1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.checkPb1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.checkPb1.Image = Resource.checkoffSmall;
            this.checkPb1.Location = new System.Drawing.Point(0, 0);
            this.checkPb1.Name = "checkPb1";
            this.checkPb1.Size = new System.Drawing.Size(21, 19);
            this.checkPb1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.checkPb1.TabIndex = 39;
            this.checkPb1.TabStop = false;
            this.checkPb1.Click += new System.EventHandler(this.checkboxPb_Click);
            // 
            // CustomCheckboxSmall
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.checkPb1);
            this.Controls.Add(this.checkFalseCb1);
            this.ForeColor = System.Drawing.Color.Transparent;
            this.Name = "CustomCheckboxSmall";
            this.Size = new System.Drawing.Size(21, 19);
            ((System.ComponentModel.ISupportInitialize)(this.checkPb1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        private System.Windows.Forms.PictureBox checkPb1;
        private System.Windows.Forms.CheckBox checkFalseCb1;
    }
}
