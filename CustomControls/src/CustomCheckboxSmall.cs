/*
 * A small checkbox control in which a picture box, added to Controls before the CheckBox and so
 * above it in z-order, covers the CheckBox and shows an image for its checked, focused and enabled
 * state. Clicking the picture focuses the inner CheckBox and toggles it. Its CheckedChanged
 * handler then picks the image and raises the control's own events. Focus handlers swap between
 * the focus and plain images and forward the event. The public methods set state directly and
 * choose the image themselves, and SetEnabled also chooses greyed or plain images.
 */
#region using directives

using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

#endregion

namespace CustomControls
{
    public partial class CustomCheckboxSmall : UserControl
    {
        #region Events
 
        public event EventHandler checkPb1Click;
        public event EventHandler CheckBoxGotFocus;
        public event EventHandler CheckBoxLostFocus;
        public event EventHandler CheckBoxCheckChanged;
        /// <summary>
        /// OnUserControlCheckChanged passes this control as sender, while CheckBoxCheckChanged
        /// passes the inner CheckBox.
        /// </summary>
        public delegate void ChecboxChangeEventHandler(object sender, EventArgs e);
        public event ChecboxChangeEventHandler OnUserControlCheckChanged;
        #endregion
        #region variables

        /// <summary>
        /// When true, CheckedChanged skips the image update but still raises both events.
        /// </summary>
        private bool ignoreit = false;
        /// <summary>
        /// Only appended to debug trace messages.
        /// </summary>
        private string version = "v2";

        #endregion
        #region Constructor
        public CustomCheckboxSmall()
        {
            InitializeComponent();
        }

        #endregion
        #region Properties

        public PictureBox CheckPB
        {
            get { return checkPb1; }
            // Assigns the field only. The new box is not added to Controls and gets none of the
            // designer's Click wiring, yet later image updates go to it.
            set { this.checkPb1 = value; }
        }

        public CheckBox CheckFalseCB
        {
            get { return checkFalseCb1; }
        }
        #endregion
        #region Event Handlers
        private void falseCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (!ignoreit)
            {
                if (checkFalseCb1.Checked)
                    this.checkBoxCheckOn();
                else
                    this.checkBoxCheckOff();
            }

            // Both events fire after the image update, in this order, whether or not ignoreit is
            // set.
            if (this.OnUserControlCheckChanged != null)
                this.OnUserControlCheckChanged(this, e);

            if (this.CheckBoxCheckChanged != null)
                this.CheckBoxCheckChanged(sender, e);

            Debug.WriteLine("check changed" + version);
        }

        private void checkBoxCheckOn()
        {
            
            // Only the inner CheckBox's focus counts here, not the UserControl's.
            if (checkFalseCb1.Focused)
                checkPb1.Image = Resource.checkonFocusSmall;
            else
                checkPb1.Image = Resource.checkonSmall;
        }

        private void checkBoxCheckOff()
        {
            if (checkFalseCb1.Focused)
                checkPb1.Image = Resource.checkoffFocusSmall;
            else
                checkPb1.Image = Resource.checkoffSmall;
        }

        /// <summary>
        /// The designer's Click handler for the picture box. Focusing first means that when Checked
        /// changes, CheckedChanged sees the CheckBox focused and picks a focus image.
        /// </summary>
        public virtual void checkboxPb_Click(object sender, EventArgs e)
        {
            Debug.WriteLine("pb click" + version);

           
            checkFalseCb1.Focus();
            if (this.checkFalseCb1.Checked)
            {
                checkFalseCb1.Checked = false;
            }
            else
            {
                checkFalseCb1.Checked = true;
            }
            
        }

        [Obsolete]
        private void checkPb1_Click(object sender, EventArgs e)
        {
            Debug.WriteLine("my event click" + version);
            checkPb1.Image = Resource.radio_onFocus;
            checkFalseCb1.Focus();
            checkFalseCb1.Checked = true;



            if (this.checkPb1Click != null)
            {
                Debug.WriteLine("my event click" + version);
            }
        }

        private void checkfalse_GotFocus(object sender, EventArgs e)
        {
            Debug.WriteLine("got focus");
            try
            {
                // The designer wires this handler only to checkFalseCb1, so sender is that
                // CheckBox.
                CheckBox chk = (CheckBox)sender;
                if (chk.Checked)
                    checkPb1.Image = Resource.checkonFocusSmall;
                else
                    checkPb1.Image = Resource.checkoffFocusSmall;
            }
            catch (Exception) { throw; }
            if (CheckBoxGotFocus != null)
            {
                CheckBoxGotFocus(sender, e);
            }

        }

        private void checkfalse_LostFocus(object sender, EventArgs e)
        {
            Debug.WriteLine("lost focus");
            try
            {
                CheckBox chk = (CheckBox)sender;
                if (chk.Checked)
                    checkPb1.Image = Resource.checkonSmall;
                else
                    checkPb1.Image = Resource.checkoffSmall;
            }
            catch (Exception) { throw; }
            if (CheckBoxLostFocus != null)
            {
                CheckBoxLostFocus(sender, e);
                Debug.WriteLine("this.CheckBoxLostFocus(sender, e) focus");
            }

        }
        #endregion
        #region Public methods

        /// <summary>
        /// Does nothing while the control is disabled. Setting Checked raises CheckedChanged, whose
        /// handler picks an image by inner focus only, and the code below then overrides that image
        /// counting this.Focused too. For example, if the box is checked and the UserControl has
        /// focus but the CheckBox does not, the result is checkonFocusSmall.
        /// </summary>
        public void CheckCheckBox(bool check)
        {
            if (this.Enabled)
            {
                checkFalseCb1.Checked = check;
                if (checkFalseCb1.Checked)
                {
                    if (checkFalseCb1.Focused || this.Focused)
                        checkPb1.Image = Resource.checkonFocusSmall;
                    else
                        checkPb1.Image = Resource.checkonSmall;
                    return;
                }

                if (checkFalseCb1.Focused || this.Focused)
                    checkPb1.Image = Resource.checkoffFocusSmall;
                else
                    checkPb1.Image = Resource.checkoffSmall;
            }
        }

        /// <summary>
        /// Ignores Enabled and actual focus. ignoreFocus true forces the plain images, false forces
        /// the focus images.
        /// </summary>
        public void CheckCheckBox(bool check, bool ignoreFocus)
        {
            checkFalseCb1.Checked = check;
            if (checkFalseCb1.Checked)
            {
                if (ignoreFocus)
                    checkPb1.Image = Resource.checkonSmall;
                else
                    checkPb1.Image = Resource.checkonFocusSmall;

                return;
            }

            if (ignoreFocus)
                checkPb1.Image = Resource.checkoffSmall;
            else
                checkPb1.Image = Resource.checkoffFocusSmall;
        }

        /// <summary>
        /// Sets Enabled on both the UserControl and the inner CheckBox before checking focus. When
        /// disabled, a checked box always shows the greyed image, while an unchecked one shows the
        /// focus or plain image.
        /// </summary>
        public void SetEnabled(bool enabled)
        {
            if (enabled)
            {
                this.Enabled = true;
                checkFalseCb1.Enabled = true;
                if (checkFalseCb1.Focused || this.Focused)
                {
                    if (checkFalseCb1.Checked)
                    {
                        checkPb1.Image = Resource.checkonFocusSmall;
                    }
                    else
                    {
                        checkPb1.Image = Resource.checkoffFocusSmall;
                    }
                }
                else 
                {
                    if (checkFalseCb1.Checked)
                    {
                        checkPb1.Image = Resource.checkonSmall;
                    }
                    else
                    {
                        checkPb1.Image = Resource.checkoffSmall;
                    }
                }
            }
            else 
            {
                this.Enabled = false;
                checkFalseCb1.Enabled = false;
                if (checkFalseCb1.Focused || this.Focused)
                {
                    if (checkFalseCb1.Checked)
                    {
                        checkPb1.Image = Resource.checkongrayedoutSmall;
                    }
                    else
                    {
                        checkPb1.Image = Resource.checkoffFocusSmall;
                    }
                }
                else
                {
                    if (checkFalseCb1.Checked)
                    {
                        checkPb1.Image = Resource.checkongrayedoutSmall;
                    }
                    else
                    {
                        checkPb1.Image = Resource.checkoffSmall;
                    }
                }
            }


        }

        /// <summary>
        /// Read-only. Checked state is set through CheckCheckBox.
        /// </summary>
        public bool Checked
        {
            get { return checkFalseCb1.Checked; }
        }
    }

    #endregion
}
