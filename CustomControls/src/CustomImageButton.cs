/*
 * Draws a button as a picture over a real Button. The Button takes keyboard focus and clicks, and
 * the PictureBox in front of it shows the normal, focused or down image. Clicks on either one run
 * OnButtonClicked, which shows the down image for 200 ms, raises OnUserControlButtonClicked and
 * then shows the focused image. GotFocus and LostFocus on the Button swap between the focused and
 * normal images. All three images start as Resource.missingImage until a constructor argument or a
 * property replaces them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CustomControls
{
	/// <summary>
	/// Summary description for CustomImageButton.
	/// </summary>
	public class CustomImageButton : System.Windows.Forms.UserControl
	{
        #region inzialize

        /// <summary>
        /// The Button behind the picture. It holds focus and takes keyboard clicks, and its focus
        /// events drive the image.
        /// </summary>
        private System.Windows.Forms.Button falseButton1;
        /// <summary>
        /// Added to Controls first, so it is drawn in front of falseButton1 and gets the mouse
        /// clicks over it.
        /// </summary>
        private System.Windows.Forms.PictureBox pictureBoxbutton1;

        // Variables
        private System.Drawing.Image normalImage;
        /// <summary>
        /// Shown while falseButton1 has focus and after a click ends, unless the flag below is set.
        /// </summary>
        private System.Drawing.Image focusedImage;
        /// <summary>
        /// Shown only during the 200 ms pause in OnButtonClicked.
        /// </summary>
        private System.Drawing.Image downImage;
        /// <summary>
        /// The constructor copies this into all three images. Changing it later leaves those images
        /// as they are.
        /// </summary>
        private System.Drawing.Image missingImage;
        /// <summary>
        /// When true, OnButtonClicked keeps the image a subscriber set, for example through
        /// SetButtonImage, instead of showing the focused image after the event.
        /// </summary>
        private bool willOverrideAfterButtonPressImage = false;
        /// <summary>
        /// Delegate for the OnUserControlButtonClicked event.
        /// </summary>
        public delegate void ButtonClickedEventHandler(object sender, 
                                                       System.EventArgs e);

        /// <summary>
        /// Occurs when the control has been clicked.
        /// </summary>
        public event ButtonClickedEventHandler OnUserControlButtonClicked;

        private System.ComponentModel.IContainer components = null;

        //Extended constructor
        public CustomImageButton(Image normalImage, Image focusedImage,Image downImage) : this()
        {
            // Initialize properties
            this.normalImage = normalImage;
            // this() runs first, so these arguments replace the missingImage defaults. A null
            // argument makes OnButtonClicked ignore clicks.
            this.focusedImage = focusedImage;
            this.downImage = downImage;
        }

        //Normal constructor
        public CustomImageButton()
        {
            // Call our own initialize
            this.InitializeComponent();

            // The picture box image is not set here, so it stays empty until focus, a click,
            // NomalImage or SetButtonImage sets one.
            this.missingImage = Resource.missingImage;
            this.normalImage = Resource.missingImage;
            this.focusedImage = Resource.missingImage;
            this.downImage = Resource.missingImage;
                  

        }
        
        #endregion

        #region set and gets / Prop

        /// <summary>
        /// Unlike FocusedImage and DownImage, this setter also puts the image on the picture box at
        /// once.
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible),Browsable(true)]
		public Image NomalImage
		{
			get
			{
				return normalImage;
			}
			set
			{
                normalImage = value;
                this.pictureBoxbutton1.Image = normalImage;
			}
		}
        private void setPicture()
        {
            this.pictureBoxbutton1.Image = normalImage;
        }

        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible), Browsable(true)]
        public Image FocusedImage
        {
            get
            {
                return focusedImage;
            }
            set
            {
                focusedImage = value;
            }
        }

        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible), Browsable(true)]
        public Image DownImage
        {
            get
            {
                return downImage;
            }
            set
            {
                downImage = value;
            }
        }

        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible), Browsable(true)]
        public Image MissingImage
        {
            get
            {
                return missingImage;
            }
            set
            {
                missingImage = value;
            }
        }

        public bool IWillOverrideAfterButtonPressImage
        {
            get
            {
                return this.willOverrideAfterButtonPressImage;
            }
            set
            {
                this.willOverrideAfterButtonPressImage = value;
            }
        }


        #endregion



        /// <summary>
        /// Focusing falseButton1 first runs button_GotFocus, whose focused image the down image
        /// then replaces. Refresh paints it immediately, because Thread.Sleep blocks the UI thread
        /// for 200 ms and no paint would otherwise run before the event.
        /// </summary>
        private void OnButtonClicked(object sender, EventArgs e)
        {
            // If any of the three images is null, the click does nothing, not even raising the
            // event.
            if (this.downImage != null && this.normalImage != null &&
                this.focusedImage != null)
            {
                this.falseButton1.Focus();
                this.pictureBoxbutton1.Image = this.downImage;
                this.pictureBoxbutton1.Refresh();

                System.Threading.Thread.Sleep(200);

                // Inform external parties of the event
                if (null != OnUserControlButtonClicked)
                    OnUserControlButtonClicked(this, e);
                // Runs after the subscribers, so by default any image they set is replaced by the
                // focused image.
                if (false == this.willOverrideAfterButtonPressImage)
                {
                    this.pictureBoxbutton1.Image = this.focusedImage;
                }
            }
        }
        //set the image e.g. okim ... is called from a windows form
        public void SetButtonImage(System.Drawing.Image setimage)
        {           
            // Only the picture changes and the stored images stay, so the next focus change or
            // click replaces this one.
            this.pictureBoxbutton1.Image = setimage;
        }
        
        //pb1 true button settings
        /// <summary>
        /// This method is called when pb1 got focus, basic goal is to make pb1 use the focused image when on focused
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_GotFocus(object sender, EventArgs e)
        {
            try
            {
                System.Windows.Forms.Button GotFocusButton = (System.Windows.Forms.Button)sender;
                // The sender is cast to Button because this handler is subscribed only on
                // falseButton1.
                this.pictureBoxbutton1.Image = this.focusedImage;
            }
            catch (Exception)
            {

                throw;
            }

        }
        /// <summary>
        /// This method is called when pb1 lost focus, basic is to make sure pb1 use normal imaga when not in focus
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_LostFocus(object sender, EventArgs e)
        {
            try
            {
                System.Windows.Forms.Button GotFocusButton = (System.Windows.Forms.Button)sender;
                // Leaving focus always shows the normal image, replacing a down image or one set
                // by SetButtonImage.
                this.pictureBoxbutton1.Image = this.normalImage;
            }
            catch (Exception)
            {

                throw;
            }

        }
        private void falseButtonClick(object sender, EventArgs ea)
        {

            try
            {
                System.Windows.Forms.Button falseButton = (System.Windows.Forms.Button)sender;
                OnButtonClicked(null, null);
            }
            catch 
            {
            }
        }


        #region Windows Form Designer generated code
        /// <summary>
        /// Disposes components only for an explicit Dispose call, not from the finalizer.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Designer generated code
	
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.falseButton1 = new System.Windows.Forms.Button();
            this.pictureBoxbutton1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxbutton1)).BeginInit();
            this.SuspendLayout();
            // 
            // falseButton1
            // 
            this.falseButton1.Location = new System.Drawing.Point(14, 9);
            this.falseButton1.Name = "falseButton1";
            this.falseButton1.Size = new System.Drawing.Size(49, 15);
            this.falseButton1.TabIndex = 0;
            this.falseButton1.Text = "button1";
            this.falseButton1.UseVisualStyleBackColor = true;
            this.falseButton1.Click += new System.EventHandler(this.OnButtonClicked);
            this.falseButton1.GotFocus += new System.EventHandler(this.button_GotFocus);
            this.falseButton1.LostFocus += new System.EventHandler(this.button_LostFocus);
            // 
            // pictureBoxbutton1
            // 
            this.pictureBoxbutton1.Location = new System.Drawing.Point(0, 0);
            this.pictureBoxbutton1.Name = "pictureBoxbutton1";
            this.pictureBoxbutton1.Size = new System.Drawing.Size(91, 30);
            this.pictureBoxbutton1.TabIndex = 1;
            this.pictureBoxbutton1.TabStop = false;
            this.pictureBoxbutton1.Click += new System.EventHandler(this.OnButtonClicked);
            // 
            // CustomImageButton
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.pictureBoxbutton1);
            this.Controls.Add(this.falseButton1);
            this.Name = "CustomImageButton";
            this.Size = new System.Drawing.Size(91, 30);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxbutton1)).EndInit();
            this.ResumeLayout(false);

        }

        

        #endregion

        #endregion


    }

}
