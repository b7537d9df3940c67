/*
 * Builds a test window holding one instance of each custom control and prints each control's
 * events to the console. This lets a developer check how each control behaves visually on the dark
 * background.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CustomControls;

/// <summary>
/// A window with the library's controls; what their events report is printed.
/// </summary>
static class Program
{
    /// <summary>
    /// Windows Forms needs a single-threaded apartment on the UI thread.
    /// </summary>
    [STAThread]
    static void Main()
    {
        Form form = new Form { Text = "Custom controls", ClientSize = new Size(320, 240), BackColor = Color.FromArgb(43, 43, 43) };

        CustomCheckbox checkbox = new CustomCheckbox { Location = new Point(20, 20) };
        checkbox.OnUserControlCheckChanged += (s, e) => Console.WriteLine("CustomCheckbox checked: " + checkbox.Checked);
        CustomCheckboxSmall small = new CustomCheckboxSmall { Location = new Point(70, 25) };
        small.OnUserControlCheckChanged += (s, e) => Console.WriteLine("CustomCheckboxSmall checked: " + small.Checked);
        CustomRadioButton radio = new CustomRadioButton { Location = new Point(110, 18) };
        radio.RadioCheckChanged += (s, e) => Console.WriteLine("CustomRadioButton checked: " + radio.Checked);
        CustomImageButton button = new CustomImageButton { Location = new Point(20, 80) };
        // Sets the button's NomalImage to its own MissingImage, so the button has something to
        // draw without any image files.
        button.NomalImage = button.MissingImage;
        button.OnUserControlButtonClicked += (s, e) => Console.WriteLine("CustomImageButton clicked");
        // Added after the button in AddRange, so it sits behind the button in z-order.
        CustomFrame frame = new CustomFrame { Location = new Point(18, 78), Size = new Size(95, 34) };
        // At this size the arrows are 19 pixels each and the track is 162 pixels, so with
        // LargeChange 20 over 0..100 the thumb is 27 pixels long. Each arrow click moves the value
        // by 5.
        CustomScrollbarStretchThumb scrollBar = new CustomScrollbarStretchThumb { Location = new Point(280, 20), Size = new Size(19, 200), Maximum = 100, LargeChange = 20, SmallChange = 5F, ChannelColor = Color.Black };
        // Fires only when the value actually changes, so clicks at either end of the range print
        // nothing.
        scrollBar.Scroll += (s, e) => Console.WriteLine("CustomScrollbarStretchThumb value: " + scrollBar.Value);

        form.Controls.AddRange(new Control[] { checkbox, small, radio, button, frame, scrollBar });
        Application.Run(form);
    }
}
