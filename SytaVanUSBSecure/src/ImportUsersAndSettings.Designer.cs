using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SytaVanUSBSecure
{
    partial class ImportUsersAndSettings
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportUsersAndSettings));
            this.label13 = new System.Windows.Forms.Label();
            this.droptimer = new System.Windows.Forms.Timer(this.components);
            this.softwareToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.followingUsersWillBeImportedLabel1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.loginnameHeaderPanel1 = new System.Windows.Forms.Panel();
            this.loginNameHeaderLbl = new System.Windows.Forms.Label();
            this.surnameHeaderPanel1 = new System.Windows.Forms.Panel();
            this.surnameHeaderLbl = new System.Windows.Forms.Label();
            this.firstnameHeaderPanel1 = new System.Windows.Forms.Panel();
            this.firstNameHeaderLbl = new System.Windows.Forms.Label();
            this.customFrame1 = new CustomControls.CustomFrame();
            this.customScroll1 = new CustomControls.CustomScrollbarStretchThumb();
            this.usersListScrollyPanel = new System.Windows.Forms.Panel();
            this.usersListPanelBorder = new CustomControls.CustomFrame();
            this.cancelCIButton1 = new CustomControls.CustomImageButton();
            this.saveCIButton1 = new CustomControls.CustomImageButton();
            this.importUsersAndSettingsLabel1 = new System.Windows.Forms.Label();
            this.topDivider = new System.Windows.Forms.PictureBox();
            this.bottomDivider = new System.Windows.Forms.PictureBox();
            this.panel1.SuspendLayout();
            this.loginnameHeaderPanel1.SuspendLayout();
            this.surnameHeaderPanel1.SuspendLayout();
            this.firstnameHeaderPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.topDivider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bottomDivider)).BeginInit();
            this.SuspendLayout();
            // 
            // label13
            // 
            this.label13.Font = new System.Drawing.Font("Franklin Gothic Medium", 9.75F);
            this.label13.Location = new System.Drawing.Point(4, 252);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(158, 10);
            this.label13.TabIndex = 7;
            this.label13.Text = "asdasdsadasdas";
            // 
            // followingUsersWillBeImportedLabel1
            // 
            this.followingUsersWillBeImportedLabel1.AutoSize = true;
            this.followingUsersWillBeImportedLabel1.BackColor = System.Drawing.Color.Transparent;
            this.followingUsersWillBeImportedLabel1.Font = new System.Drawing.Font("Franklin Gothic Medium", 9.75F);
            this.followingUsersWillBeImportedLabel1.Location = new System.Drawing.Point(154, 49);
            this.followingUsersWillBeImportedLabel1.Name = "followingUsersWillBeImportedLabel1";
            this.followingUsersWillBeImportedLabel1.Size = new System.Drawing.Size(208, 17);
            this.followingUsersWillBeImportedLabel1.TabIndex = 118;
            this.followingUsersWillBeImportedLabel1.Text = "The following users will be imported:";
            this.followingUsersWillBeImportedLabel1.Visible = false;
            // 
            // panel1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(43)))), ((int)(((byte)(43)))), ((int)(((byte)(43)))));
            this.panel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.panel1.Controls.Add(this.loginnameHeaderPanel1);
            this.panel1.Controls.Add(this.surnameHeaderPanel1);
            this.panel1.Controls.Add(this.firstnameHeaderPanel1);
            this.panel1.Location = new System.Drawing.Point(25, 76);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(454, 32);
            this.panel1.TabIndex = 116;
            this.panel1.Visible = false;
            // 
            // loginnameHeaderPanel1
            // 
            this.loginnameHeaderPanel1.AutoScroll = true;
            this.loginnameHeaderPanel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(43)))), ((int)(((byte)(43)))), ((int)(((byte)(43)))));
            this.loginnameHeaderPanel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.loginnameHeaderPanel1.Controls.Add(this.loginNameHeaderLbl);
            this.loginnameHeaderPanel1.Location = new System.Drawing.Point(5, 2);
            this.loginnameHeaderPanel1.Name = "loginnameHeaderPanel1";
            this.loginnameHeaderPanel1.Size = new System.Drawing.Size(94, 28);
            this.loginnameHeaderPanel1.TabIndex = 127;
            this.loginnameHeaderPanel1.Click += new System.EventHandler(this.loginnameHeaderPanel1_Click);
            // 
            // loginNameHeaderLbl
            // 
            this.loginNameHeaderLbl.AutoSize = true;
            this.loginNameHeaderLbl.BackColor = System.Drawing.Color.Transparent;
            this.loginNameHeaderLbl.Font = new System.Drawing.Font("Franklin Gothic Medium", 9.75F);
            this.loginNameHeaderLbl.Location = new System.Drawing.Point(7, 6);
            this.loginNameHeaderLbl.Name = "loginNameHeaderLbl";
            this.loginNameHeaderLbl.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.loginNameHeaderLbl.Size = new System.Drawing.Size(74, 17);
            this.loginNameHeaderLbl.TabIndex = 114;
            this.loginNameHeaderLbl.Text = "Login Name";
            this.loginNameHeaderLbl.Click += new System.EventHandler(this.loginNameHeaderLbl_Click);
            // 
            // surnameHeaderPanel1
            // 
            this.surnameHeaderPanel1.AutoScroll = true;
            this.surnameHeaderPanel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(43)))), ((int)(((byte)(43)))), ((int)(((byte)(43)))));
            this.surnameHeaderPanel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.surnameHeaderPanel1.Controls.Add(this.surnameHeaderLbl);
            this.surnameHeaderPanel1.Location = new System.Drawing.Point(260, 1);
            this.surnameHeaderPanel1.Name = "surnameHeaderPanel1";
            this.surnameHeaderPanel1.Size = new System.Drawing.Size(120, 28);
            this.surnameHeaderPanel1.TabIndex = 129;
            this.surnameHeaderPanel1.Click += new System.EventHandler(this.surnameHeaderPanel1_Click);
            // 
            // surnameHeaderLbl
            // 
            this.surnameHeaderLbl.AutoSize = true;
            this.surnameHeaderLbl.BackColor = System.Drawing.Color.Transparent;
            this.surnameHeaderLbl.Font = new System.Drawing.Font("Franklin Gothic Medium", 9.75F);
            this.surnameHeaderLbl.Location = new System.Drawing.Point(7, 6);
            this.surnameHeaderLbl.Name = "surnameHeaderLbl";
            this.surnameHeaderLbl.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.surnameHeaderLbl.Size = new System.Drawing.Size(58, 17);
            this.surnameHeaderLbl.TabIndex = 114;
            this.surnameHeaderLbl.Text = "Surname";
            this.surnameHeaderLbl.Click += new System.EventHandler(this.surnameHeaderLbl_Click);
            // 
            // firstnameHeaderPanel1
            // 
            this.firstnameHeaderPanel1.AutoScroll = true;
            this.firstnameHeaderPanel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(43)))), ((int)(((byte)(43)))), ((int)(((byte)(43)))));
            this.firstnameHeaderPanel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.firstnameHeaderPanel1.Controls.Add(this.firstNameHeaderLbl);
            this.firstnameHeaderPanel1.Location = new System.Drawing.Point(120, 2);
            this.firstnameHeaderPanel1.Name = "firstnameHeaderPanel1";
            this.firstnameHeaderPanel1.Size = new System.Drawing.Size(120, 28);
            this.firstnameHeaderPanel1.TabIndex = 128;
            this.firstnameHeaderPanel1.Click += new System.EventHandler(this.firstnameHeaderPanel1_Click);
            // 
            // firstNameHeaderLbl
            // 
            this.firstNameHeaderLbl.AutoSize = true;
            this.firstNameHeaderLbl.BackColor = System.Drawing.Color.Transparent;
            this.firstNameHeaderLbl.Font = new System.Drawing.Font("Franklin Gothic Medium", 9.75F);
            this.firstNameHeaderLbl.Location = new System.Drawing.Point(7, 6);
            this.firstNameHeaderLbl.Name = "firstNameHeaderLbl";
            this.firstNameHeaderLbl.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.firstNameHeaderLbl.Size = new System.Drawing.Size(68, 17);
            this.firstNameHeaderLbl.TabIndex = 114;
            this.firstNameHeaderLbl.Text = "First Name";
            this.firstNameHeaderLbl.Click += new System.EventHandler(this.firstNameHeaderLbl_Click);
            // 
            // customFrame1
            // 
            this.customFrame1.BackColor = System.Drawing.Color.Transparent;
            this.customFrame1.BorderColourBottom = System.Drawing.Color.FromArgb(((int)(((byte)(79)))), ((int)(((byte)(79)))), ((int)(((byte)(79)))));
            this.customFrame1.BorderColourLeft = System.Drawing.Color.FromArgb(((int)(((byte)(24)))), ((int)(((byte)(24)))), ((int)(((byte)(24)))));
            this.customFrame1.BorderColourRight = System.Drawing.Color.FromArgb(((int)(((byte)(79)))), ((int)(((byte)(79)))), ((int)(((byte)(79)))));
            this.customFrame1.BorderColourTop = System.Drawing.Color.FromArgb(((int)(((byte)(24)))), ((int)(((byte)(24)))), ((int)(((byte)(24)))));
            this.customFrame1.BorderOffset = 0;
            this.customFrame1.BorderSize = 1;
            this.customFrame1.Location = new System.Drawing.Point(24, 75);
            this.customFrame1.Name = "customFrame1";
            this.customFrame1.Size = new System.Drawing.Size(456, 34);
            this.customFrame1.TabIndex = 117;
            this.customFrame1.Visible = false;
            // 
            // customScroll1
            // 
            this.customScroll1.BackColor = System.Drawing.Color.Transparent;
            this.customScroll1.ChannelColor = System.Drawing.Color.FromArgb(((int)(((byte)(43)))), ((int)(((byte)(43)))), ((int)(((byte)(43)))));
            this.customScroll1.DownArrowImage = ((System.Drawing.Image)(resources.GetObject("customScroll1.DownArrowImage")));
            this.customScroll1.FineAdjust = 0;
            this.customScroll1.LargeChange = 10;
            this.customScroll1.Location = new System.Drawing.Point(460, 110);
            this.customScroll1.Maximum = 100;
            this.customScroll1.Minimum = 0;
            this.customScroll1.MinimumSize = new System.Drawing.Size(19, 71);
            this.customScroll1.Name = "customScroll1";
            this.customScroll1.Size = new System.Drawing.Size(19, 219);
            this.customScroll1.SmallChange = 1F;
            this.customScroll1.TabIndex = 114;
            this.customScroll1.UpArrowImage = ((System.Drawing.Image)(resources.GetObject("customScroll1.UpArrowImage")));
            this.customScroll1.Value = 0;
            this.customScroll1.Scroll += new System.EventHandler(this.usersScroll1_Scroll);
            // 
            // usersListScrollyPanel
            // 
            this.usersListScrollyPanel.AutoScroll = true;
            this.usersListScrollyPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(43)))), ((int)(((byte)(43)))), ((int)(((byte)(43)))));
            this.usersListScrollyPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.usersListScrollyPanel.Location = new System.Drawing.Point(25, 111);
            this.usersListScrollyPanel.Name = "usersListScrollyPanel";
            this.usersListScrollyPanel.Size = new System.Drawing.Size(454, 217);
            this.usersListScrollyPanel.TabIndex = 115;
            // 
            // usersListPanelBorder
            // 
            this.usersListPanelBorder.BackColor = System.Drawing.Color.Transparent;
            this.usersListPanelBorder.BorderColourBottom = System.Drawing.Color.FromArgb(((int)(((byte)(79)))), ((int)(((byte)(79)))), ((int)(((byte)(79)))));
            this.usersListPanelBorder.BorderColourLeft = System.Drawing.Color.FromArgb(((int)(((byte)(24)))), ((int)(((byte)(24)))), ((int)(((byte)(24)))));
            this.usersListPanelBorder.BorderColourRight = System.Drawing.Color.FromArgb(((int)(((byte)(79)))), ((int)(((byte)(79)))), ((int)(((byte)(79)))));
            this.usersListPanelBorder.BorderColourTop = System.Drawing.Color.FromArgb(((int)(((byte)(24)))), ((int)(((byte)(24)))), ((int)(((byte)(24)))));
            this.usersListPanelBorder.BorderOffset = 0;
            this.usersListPanelBorder.BorderSize = 1;
            this.usersListPanelBorder.Location = new System.Drawing.Point(24, 110);
            this.usersListPanelBorder.Name = "usersListPanelBorder";
            this.usersListPanelBorder.Size = new System.Drawing.Size(456, 220);
            this.usersListPanelBorder.TabIndex = 116;
            // 
            // cancelCIButton1
            // 
            this.cancelCIButton1.BackColor = System.Drawing.Color.Transparent;
            this.cancelCIButton1.DownImage = global::SytaVanUSBSecure.Properties.Resources.cancelon;
            this.cancelCIButton1.FocusedImage = global::SytaVanUSBSecure.Properties.Resources.canceloffFocus;
            this.cancelCIButton1.IWillOverrideAfterButtonPressImage = false;
            this.cancelCIButton1.Location = new System.Drawing.Point(299, 359);
            this.cancelCIButton1.MissingImage = ((System.Drawing.Image)(resources.GetObject("cancelCIButton1.MissingImage")));
            this.cancelCIButton1.Name = "cancelCIButton1";
            this.cancelCIButton1.NomalImage = global::SytaVanUSBSecure.Properties.Resources.canceloff;
            this.cancelCIButton1.Size = new System.Drawing.Size(91, 30);
            this.cancelCIButton1.TabIndex = 9;
            this.cancelCIButton1.OnUserControlButtonClicked += new CustomControls.CustomImageButton.ButtonClickedEventHandler(this.cancelCIButton1_OnUserControlButtonClicked);
            // 
            // saveCIButton1
            // 
            this.saveCIButton1.BackColor = System.Drawing.Color.Transparent;
            this.saveCIButton1.DownImage = global::SytaVanUSBSecure.Properties.Resources.finishon;
            this.saveCIButton1.FocusedImage = global::SytaVanUSBSecure.Properties.Resources.finishoffFocus;
            this.saveCIButton1.IWillOverrideAfterButtonPressImage = false;
            this.saveCIButton1.Location = new System.Drawing.Point(391, 359);
            this.saveCIButton1.MissingImage = ((System.Drawing.Image)(resources.GetObject("saveCIButton1.MissingImage")));
            this.saveCIButton1.Name = "saveCIButton1";
            this.saveCIButton1.NomalImage = global::SytaVanUSBSecure.Properties.Resources.finishoff;
            this.saveCIButton1.Size = new System.Drawing.Size(91, 30);
            this.saveCIButton1.TabIndex = 0;
            this.saveCIButton1.OnUserControlButtonClicked += new CustomControls.CustomImageButton.ButtonClickedEventHandler(this.saveCIButton1_OnUserControlButtonClicked);
            // 
            // importUsersAndSettingsLabel1
            // 
            this.importUsersAndSettingsLabel1.AutoSize = true;
            this.importUsersAndSettingsLabel1.BackColor = System.Drawing.Color.Transparent;
            this.importUsersAndSettingsLabel1.Font = new System.Drawing.Font("Franklin Gothic Medium", 9.75F);
            this.importUsersAndSettingsLabel1.Location = new System.Drawing.Point(219, 15);
            this.importUsersAndSettingsLabel1.Name = "importUsersAndSettingsLabel1";
            this.importUsersAndSettingsLabel1.Size = new System.Drawing.Size(78, 17);
            this.importUsersAndSettingsLabel1.TabIndex = 54;
            this.importUsersAndSettingsLabel1.Text = "Import Users";
            this.importUsersAndSettingsLabel1.Visible = false;
            // 
            // topDivider
            // 
            this.topDivider.BackColor = System.Drawing.Color.Transparent;
            this.topDivider.Image = ((System.Drawing.Image)(resources.GetObject("topDivider.Image")));
            this.topDivider.Location = new System.Drawing.Point(26, 41);
            this.topDivider.Name = "topDivider";
            this.topDivider.Size = new System.Drawing.Size(454, 2);
            this.topDivider.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.topDivider.TabIndex = 5;
            this.topDivider.TabStop = false;
            // 
            // bottomDivider
            // 
            this.bottomDivider.BackColor = System.Drawing.Color.Transparent;
            this.bottomDivider.Image = ((System.Drawing.Image)(resources.GetObject("bottomDivider.Image")));
            this.bottomDivider.Location = new System.Drawing.Point(26, 338);
            this.bottomDivider.Name = "bottomDivider";
            this.bottomDivider.Size = new System.Drawing.Size(454, 2);
            this.bottomDivider.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.bottomDivider.TabIndex = 4;
            this.bottomDivider.TabStop = false;
            // 
            // ImportUsersAndSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(516, 414);
            this.ControlBox = false;
            this.Controls.Add(this.followingUsersWillBeImportedLabel1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.customFrame1);
            this.Controls.Add(this.customScroll1);
            this.Controls.Add(this.usersListScrollyPanel);
            this.Controls.Add(this.usersListPanelBorder);
            this.Controls.Add(this.cancelCIButton1);
            this.Controls.Add(this.saveCIButton1);
            this.Controls.Add(this.importUsersAndSettingsLabel1);
            this.Controls.Add(this.topDivider);
            this.Controls.Add(this.bottomDivider);
            this.DoubleBuffered = true;
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ImportUsersAndSettings";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "ImportUsersAndSettings";
            this.Load += new System.EventHandler(this.ImportUsersAndSettings_Load);
            this.Shown += new System.EventHandler(this.ImportUsersAndSettings_Shown);
            this.panel1.ResumeLayout(false);
            this.loginnameHeaderPanel1.ResumeLayout(false);
            this.loginnameHeaderPanel1.PerformLayout();
            this.surnameHeaderPanel1.ResumeLayout(false);
            this.surnameHeaderPanel1.PerformLayout();
            this.firstnameHeaderPanel1.ResumeLayout(false);
            this.firstnameHeaderPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.topDivider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bottomDivider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private ImportUsersOuter importUserOuterForm;
        private System.Windows.Forms.PictureBox bottomDivider;
        private System.Windows.Forms.PictureBox topDivider;
        private System.Windows.Forms.Timer droptimer;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label importUsersAndSettingsLabel1;
        private CustomControls.CustomImageButton saveCIButton1;
        private CustomControls.CustomImageButton cancelCIButton1;
        private System.Windows.Forms.ToolTip softwareToolTip;

        bool ignoreit = false;
        private CustomControls.CustomScrollbarStretchThumb customScroll1;
        private System.Windows.Forms.Panel usersListScrollyPanel;
        private CustomControls.CustomFrame usersListPanelBorder;
        private CustomControls.CustomFrame customFrame1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel loginnameHeaderPanel1;
        private System.Windows.Forms.Label loginNameHeaderLbl;
        private System.Windows.Forms.Panel firstnameHeaderPanel1;
        private System.Windows.Forms.Label firstNameHeaderLbl;
        private System.Windows.Forms.Panel surnameHeaderPanel1;
        private System.Windows.Forms.Label surnameHeaderLbl;
        private System.Windows.Forms.Label followingUsersWillBeImportedLabel1;
        Label currentHighlightedInterval = new Label();
        Color highlightedColor = Color.FromArgb(51, 153, 255);
        Color dehighlightedColor = Color.FromArgb(43, 43, 43);
        List<User> usersList = new List<User>();
        Dictionary<string, User> usersDict = new Dictionary<string, User>();

        bool loginNameAsc = true;
        bool firstnameAsc = true;
        bool surnameAsc = true;
        string currentSort = "LoginName";
    }
}
