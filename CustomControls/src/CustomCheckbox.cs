/*
 * Draws a checkbox as a picture over a real CheckBox. The CheckBox holds the checked state and
 * keyboard focus, and the PictureBox shows one of the Resource images chosen from that state, from
 * focus and from the enabled status. A click on the picture focuses the inner CheckBox and toggles
 * it. Its CheckedChanged handler then swaps the image and raises OnUserControlCheckChanged.
 * GotFocus and LostFocus on the inner CheckBox switch between the focus and plain images and
 * forward the event, while CheckCheckBox and SetEnabled let a form change the state from code and
 * redraw the image themselves.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing.Imaging;

namespace CustomControls
{
	/// <summary>
	/// Summary description for CustomCheckbox.
	/// </summary>
	public class CustomCheckbox : UserControl
	{
		/// <summary>
		/// Disposed in Dispose only when it is not null.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

        public delegate void ChecboxChangeEventHandler(object sender, System.EventArgs e);

        public event System.EventHandler checkPb1Click;

        public event System.EventHandler CheckBoxGotFocus;
        public event System.EventHandler CheckBoxLostFocus;
        public event System.EventHandler CheckBoxCheckChanged;

        /// <summary>
        /// Occurs when the checked state of the control has changed.
        /// </summary>
        public event ChecboxChangeEventHandler OnUserControlCheckChanged;

        /// <summary>
        /// When true, falseCheckBox_CheckedChanged leaves the image as it is but still raises
        /// OnUserControlCheckChanged.
        /// </summary>
        private bool ignoreit = false;
        /// <summary>
        /// Appended to this control's Debug output lines.
        /// </summary>
        private string version = "v2";
        /// <summary>
        /// The visible picture. It is added to Controls first, so it sits in front of the CheckBox
        /// and receives the mouse clicks over it.
        /// </summary>
        private System.Windows.Forms.PictureBox checkPb1;
        /// <summary>
        /// The real CheckBox behind the picture. Its Checked value is the control's state, and
        /// every image choice follows it.
        /// </summary>
        private System.Windows.Forms.CheckBox checkFalseCb1;

        public CustomCheckbox()
        {
            InitializeComponent();
        }

        #region Get Set

        /// <summary>
        /// Setting this only swaps the field. The new PictureBox is not added to Controls, and the
        /// Click handler from InitializeComponent stays on the old one, while later image changes
        /// go to the new one.
        /// </summary>
        public System.Windows.Forms.PictureBox CheckPB
        {
            get
            {
                return checkPb1;
            }
            set
            {
                checkPb1 = value;
            }
        }

        /// <summary>
        /// Changing Checked on this checkbox directly still runs falseCheckBox_CheckedChanged, so the
        /// picture and OnUserControlCheckChanged stay in step.
        /// </summary>
        public System.Windows.Forms.CheckBox CheckFalseCB
        {
            get
            {
                return checkFalseCb1;
            }
        }

        /// <summary>
        /// Runs on every change of checkFalseCb1.Checked, whether the change comes from a click,
        /// from CheckCheckBox or from a caller of CheckFalseCB. It passes the CheckBox's own event
        /// args on to OnUserControlCheckChanged.
        /// </summary>
        private void falseCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            if (!ignoreit)
            {
                if (checkFalseCb1.Checked)
                {
                    checkBoxCheckOn();
                }
                else
                {
                    checkBoxCheckOff();
                }
            }

            // Inform external parties of the event
            if (null != OnUserControlCheckChanged)
                OnUserControlCheckChanged(this, e);

            Debug.WriteLine("check changed" + version);
        }

        /// <summary>
        /// Picks the focus variant only when the inner CheckBox, not this control, has focus.
        /// </summary>
        private void checkBoxCheckOn()
        {
            if (checkFalseCb1.Focused)
                checkPb1.Image = Resource.checkonFocus;
            else
                checkPb1.Image = Resource.checkon;
        }

        private void checkBoxCheckOff()
        {
            if (checkFalseCb1.Focused)
                checkPb1.Image = Resource.checkoffFocus;
            else
                checkPb1.Image = Resource.checkoff;
        }

        /// <summary>
        /// If item is enabled and clicked change values 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void lowalarmchk1_Click(object sender, System.EventArgs e)
        {
            Debug.WriteLine("pb click" + version);
            // Focus comes first so that the image chosen in falseCheckBox_CheckedChanged is the
            // focus variant. Example: with the box unchecked and not focused, a click runs
            // GotFocus, which shows checkoffFocus. Checked then becomes true, and CheckedChanged
            // shows checkonFocus and raises OnUserControlCheckChanged.
            checkFalseCb1.Focus();
            if (checkFalseCb1.Checked)
            {
                checkFalseCb1.Checked = false;
            }
            else
            {
                checkFalseCb1.Checked = true;
            }
        }

        /// <summary>
        /// If items is clicked check or uncheck the item enable and so forth...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkPb1_Click(object sender, System.EventArgs e)
        {
            Debug.WriteLine("my event click" + version);
            // Sets Checked to true rather than toggling it. When it is already true, no
            // CheckedChanged follows and this radio image stays shown.
            checkPb1.Image = Resource.radio_onFocus;
            checkFalseCb1.Focus();
            checkFalseCb1.Checked = true;
            if (null != checkPb1Click)
            {
                Debug.WriteLine("my event click" + version);
            }
        }

        /// <summary>
        /// Shows the focus image for the current state. The sender is cast to CheckBox because this
        /// handler is subscribed only on checkFalseCb1, and CheckBoxGotFocus receives the inner
        /// CheckBox as sender, not this control.
        /// </summary>
        private void checkfalse_GotFocus(object sender, EventArgs e)
        {
            Debug.WriteLine("got focus");
            try
            {
                System.Windows.Forms.CheckBox variablecheckBox = (System.Windows.Forms.CheckBox)sender;
                if (variablecheckBox.Checked)
                {
                    checkPb1.Image = Resource.checkonFocus;
                }
                else
                {
                    checkPb1.Image = Resource.checkoffFocus;
                }
            }
            catch (Exception)
            {
                throw;
            }


            if (null != CheckBoxGotFocus)
            {
                this.CheckBoxGotFocus(sender, e);
            }
        }

        /// <summary>
        /// Mirror of checkfalse_GotFocus: it restores the plain image and forwards to
        /// CheckBoxLostFocus with the inner CheckBox as sender.
        /// </summary>
        private void checkfalse_LostFocus(object sender, EventArgs e)
        {
            Debug.WriteLine("lost focus");

            try
            {
                System.Windows.Forms.CheckBox variablecheckBox = (System.Windows.Forms.CheckBox)sender;
                if (variablecheckBox.Checked)
                {
                    checkPb1.Image = Resource.checkon;
                }
                else
                {
                    checkPb1.Image = Resource.checkoff;
                }
            }
            catch (Exception)
            {
                throw;
            }

            if (null != CheckBoxLostFocus)
            {
                this.CheckBoxLostFocus(sender, e);
                Debug.WriteLine("this.CheckBoxLostFocus(sender, e) focus");
            }
        }

        /// <summary>
        /// Does nothing while this control is disabled. Setting Checked fires
        /// falseCheckBox_CheckedChanged only when the value changes. The image is set again here,
        /// this time also treating focus on this control as focused, so it is right even when
        /// Checked already equalled check.
        /// </summary>
        public void CheckCheckBox(bool check)
        {
            if (this.Enabled)
            {
                checkFalseCb1.Checked = check;
                if (checkFalseCb1.Checked)
                {
                    if (checkFalseCb1.Focused || this.Focused)
                        checkPb1.Image = Resource.checkonFocus;
                    else
                        checkPb1.Image = Resource.checkon;
                }
                else
                {
                    if (checkFalseCb1.Focused || this.Focused)
                        checkPb1.Image = Resource.checkoffFocus;
                    else
                        checkPb1.Image = Resource.checkoff;
                }
            }

        }

        /// <summary>
        /// Sets the state even while the control is disabled. Real focus is not read: ignoreFocus
        /// true shows the focus variant and false shows the plain one, overriding what
        /// CheckedChanged may already have chosen.
        /// </summary>
        public void CheckCheckBox(bool check, bool ignoreFocus)
        {
            checkFalseCb1.Checked = check;
            if (checkFalseCb1.Checked)
            {
                if (!ignoreFocus)
                    checkPb1.Image = Resource.checkon;
                else
                    checkPb1.Image = Resource.checkonFocus;
            }
            else
            {
                if (!ignoreFocus)
                    checkPb1.Image = Resource.checkoff;
                else
                    checkPb1.Image = Resource.checkoffFocus;
            }
        }

        /// <summary>
        /// Enables or disables both this control and the inner CheckBox, then redraws. While
        /// disabled, a checked box shows checkongrayedout whether focused or not, and an unchecked
        /// one shows checkoffFocus when focused and checkoff otherwise.
        /// </summary>
        public void SetEnabled(bool enabled)
        {
            if (enabled)
            {
                Enabled = true;
                checkFalseCb1.Enabled = true;
                if (checkFalseCb1.Focused || this.Focused)
                {
                    if (checkFalseCb1.Checked)
                    {
                        checkPb1.Image = Resource.checkonFocus;
                    }
                    else
                    {
                        checkPb1.Image = Resource.checkoffFocus;
                    }
                }
                else
                {
                    if (checkFalseCb1.Checked)
                    {
                        checkPb1.Image = Resource.checkon;
                    }
                    else
                    {
                        checkPb1.Image = Resource.checkoff;
                    }
                }
            }
            else
            {
                Enabled = false;
                checkFalseCb1.Enabled = false;
                if (checkFalseCb1.Focused || this.Focused)
                {
                    if (checkFalseCb1.Checked)
                    {
                        checkPb1.Image = Resource.checkongrayedout;
                    }
                    else
                    {
                        checkPb1.Image = Resource.checkoffFocus;
                    }
                }
                else
                {
                    if (checkFalseCb1.Checked)
                    {
                        checkPb1.Image = Resource.checkongrayedout;
                    }
                    else
                    {
                        checkPb1.Image = Resource.checkoff;
                    }
                }
            }
        }

        /// <summary>
        /// Read-only. The state changes through CheckCheckBox, a click, SetEnabled's caller or
        /// CheckFalseCB.
        /// </summary>
        public bool Checked
        {
            get
            {
                return checkFalseCb1.Checked;
            }
        }

        #endregion

        #region Windows Form Designer generated code

        
        /// <summary>
        /// Disposes components only for an explicit Dispose call, not from the finalizer.
        /// </summary>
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
            this.checkPb1.Image = Resource.checkoff;
            this.checkPb1.Location = new System.Drawing.Point(0, 0);
            this.checkPb1.Name = "checkPb1";
            this.checkPb1.Size = new System.Drawing.Size(33, 29);
            this.checkPb1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.checkPb1.TabIndex = 39;
            this.checkPb1.TabStop = false;
            this.checkPb1.Click += new System.EventHandler(this.lowalarmchk1_Click);
            // 
            // CustomCheckbox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.checkPb1);
            this.Controls.Add(this.checkFalseCb1);
            this.ForeColor = System.Drawing.Color.Transparent;
            this.Name = "CustomCheckbox";
            this.Size = new System.Drawing.Size(33, 29);
            ((System.ComponentModel.ISupportInitialize)(this.checkPb1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

		#endregion

        #endregion

    }
}
