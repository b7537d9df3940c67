/*
 * Wraps a RadioButton with a PictureBox that draws the button face, swapping among four images for
 * checked or unchecked, focused or unfocused. Clicks on the picture focus and check the inner
 * radio button. The inner button's focus and CheckedChanged events both update the image and are
 * re-raised through this control's public events.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;


namespace CustomControls
{
    public partial class CustomRadioButton : UserControl
    {
        public event EventHandler RadioImageClick;
        /// <summary>
        /// Re-raised events pass the inner RadioButton as sender, not this control.
        /// </summary>
        public event EventHandler RadioButtonGotFocus;
        public event EventHandler RadioButtonLostFocus;
        public event EventHandler RadioCheckChanged;
        
        public CustomRadioButton()
        {
            InitializeComponent();

            // Focus handlers are wired here rather than in InitializeComponent. They pick a
            // focused image on entry and a plain image on exit.
            this.radioButton1.GotFocus += new EventHandler(this.falseRad_GotFocus);
            this.radioButton1.LostFocus += new EventHandler(this.falseRad_LostFocus);

        }

        private void radioImage_Click(object sender, EventArgs e)
        {
            // Focus() runs falseRad_GotFocus before Checked is set, and setting Checked raises
            // radioButton1_CheckedChanged when the value changes, so the image ends as
            // radio_onFocus either way.
            this.radioImage.Image = global::Resource.radio_onFocus;
            this.radioButton1.Focus();
            this.radioButton1.Checked = true;
        }

        private void radioButton1_CheckedChanged(object sender, EventArgs e)
        {
                if (this.radioButton1.Checked)
                {
                    this.radioImage.Image = global::Resource.radio_onFocus;
                }
                else
                {
                    this.radioImage.Image = global::Resource.radio_offFocus;
                }
           
            // The event is forwarded only when a subscriber exists. The trailing Debug line runs
            // either way, and only in Debug builds.
            if (RadioCheckChanged != null)
            {
                RadioCheckChanged(sender, e);
                Debug.WriteLine("radio check changed");
            }
            Debug.WriteLine("check changed");

        }

        private void falseRad_GotFocus(object sender, EventArgs e)
        {
            Debug.WriteLine("got focus");
            try
            {
                // The cast relies on this handler being attached only to radioButton1, as the
                // constructor does.
                RadioButton tempRad = (RadioButton)sender;
                if (tempRad.Checked)
                    this.radioImage.Image = global::Resource.radio_onFocus;
                else
                    this.radioImage.Image = global::Resource.radio_offFocus;
            }
            catch (Exception)
            {
                throw;
            }
            
            if (RadioButtonGotFocus != null)
            {
                RadioButtonGotFocus(sender, e);
            }
        }

        private void falseRad_LostFocus(object sender, EventArgs e)
        {
            Debug.WriteLine("lost focus");
            try
            {
                RadioButton tempRad = (RadioButton)sender;
                if (tempRad.Checked)
                    this.radioImage.Image = global::Resource.radio_on;
                else
                    this.radioImage.Image = global::Resource.radio_off;
            }
            catch (Exception)
            {
                throw;
            }
            
            if (RadioButtonLostFocus != null)
            {
                RadioButtonLostFocus(sender, e);
            }
        }

        public void CheckRadio(bool check)
        {
            // Assigning Checked raises radioButton1_CheckedChanged only when the value changes.
            // The image chosen below then overrides it, so unchecking shows radio_off rather than
            // radio_offFocus.
            this.radioButton1.Checked = check ;
            if (this.radioButton1.Checked)
            {
                this.radioImage.Image = global::Resource.radio_onFocus;
            }
            else
            {
                this.radioImage.Image = global::Resource.radio_off;
            }
        }

        /// <summary>
        /// Read-only; CheckRadio is the way to change the state from outside.
        /// </summary>
        public bool Checked
        {
            get { return this.radioButton1.Checked; }
        }


    }
}
