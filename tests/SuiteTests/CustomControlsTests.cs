/*
 * xUnit tests drive the CustomControls library's controls directly, with no form or message loop.
 * Raise calls a control's protected On* handlers through reflection, and Press pairs a mouse down
 * and up at one point. Together they let each test fire input, then assert on the control's public
 * state and on counters bumped by its events. Each test builds fresh controls and shares no state
 * with the others. The expected numbers encode the scroll bar's geometry and the check, radio,
 * calendar and image button behavior.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using CustomControls;
using Xunit;

/// <summary>
/// The control library's rules that the screens rest on (run under Xvfb).
/// </summary>
public class CustomControlsTests
{
    /// <summary>
    /// Finds the handler by its exact argument type, so a MouseEventArgs picks
    /// OnMouseDown(MouseEventArgs); a name or type that matches no method leaves GetMethod null and
    /// the Invoke throws NullReferenceException.
    /// </summary>
    private static void Raise(Control control, string method, EventArgs e)
    {
        control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new[] { e.GetType() }, null)
            .Invoke(control, new object[] { e });
    }

    /// <summary>
    /// Down and up land at the same point with x fixed at 5, so only y decides which part of the
    /// bar is hit.
    /// </summary>
    private static void Press(Control control, int y)
    {
        Raise(control, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, y, 0));
        Raise(control, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, y, 0));
    }

    [Fact]
    public void TheScrollBarClampsItsValueAndRaisesScrollOnlyOnAChange()
    {
        CustomScrollbarStretchThumb bar = new CustomScrollbarStretchThumb { Minimum = 0, Maximum = 100 };
        int scrolls = 0;
        bar.Scroll += delegate { scrolls++; };

        // 150 is over Maximum and clamps to 100 (first Scroll); setting 100 again changes nothing
        // and raises none, and -5 clamps to 0 (second Scroll).
        bar.Value = 150;
        Assert.Equal(100, bar.Value);
        bar.Value = 100;
        bar.Value = -5;
        Assert.Equal(0, bar.Value);
        Assert.Equal(2, scrolls);

        // Lowering Maximum below the current Value pulls the Value down with it, 80 to 50.
        bar.Value = 80;
        bar.Maximum = 50;
        Assert.Equal(50, bar.Value);
    }

    [Fact]
    public void TheArrowsMoveBySmallChangeTheChannelByLargeChangeAndTheThumbDrags()
    {
        CustomScrollbarStretchThumb bar = new CustomScrollbarStretchThumb { Size = new System.Drawing.Size(19, 219), Maximum = 100, LargeChange = 10, SmallChange = 15F, Value = 50 };

        // The expected values trace as: y = 5 hits the upper arrow, 50 - 15 = 35; y = 214 the
        // lower arrow, 35 + 15 = 50; y = 190 the channel below the thumb, 50 + 10 = 60; y = 25 the
        // channel above it, 60 - 10 = 50.
        Press(bar, 5);
        Assert.Equal(35, bar.Value);
        Press(bar, 214);
        Assert.Equal(50, bar.Value);
        Press(bar, 190);
        Assert.Equal(60, bar.Value);
        Press(bar, 25);
        Assert.Equal(50, bar.Value);
        // Four more lower-arrow steps go 65, 80, 95 and then clamp at 100 instead of 110.
        Press(bar, 214);
        Press(bar, 214);
        Press(bar, 214);
        Press(bar, 214);
        Assert.Equal(100, bar.Value);

        // Thumb at the bottom of the channel: drag it to the top.
        Raise(bar, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 195, 0));
        // Moving with the button held from y = 195 to y = 0 must drag the thumb rather than page
        // the channel, ending at Minimum.
        Raise(bar, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 5, 0, 0));
        Raise(bar, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 0, 0));
        Assert.Equal(0, bar.Value);
    }

    [Fact]
    public void TheCheckBoxesFollowTheirCheckAndEnabledStatesAndReportChanges()
    {
        CustomCheckbox big = new CustomCheckbox();
        CustomCheckboxSmall small = new CustomCheckboxSmall();
        int bigChanges = 0, smallChanges = 0;
        big.OnUserControlCheckChanged += delegate { bigChanges++; };
        small.OnUserControlCheckChanged += delegate { smallChanges++; };

        // Checking an already checked box raises no second change event.
        big.CheckCheckBox(true);
        big.CheckCheckBox(true);
        Assert.True(big.Checked);
        Assert.Equal(1, bigChanges);
        big.lowalarmchk1_Click(big, EventArgs.Empty);
        Assert.False(big.Checked);

        // While disabled, the one-argument CheckCheckBox is ignored, but the overload called with
        // false as its second argument still checks the box.
        big.SetEnabled(false);
        Assert.False(big.Enabled);
        big.CheckCheckBox(true);
        Assert.False(big.Checked);
        big.CheckCheckBox(true, false);
        Assert.True(big.Checked);

        // The click toggles the small box on and CheckCheckBox(false, true) turns it off, so two
        // changes are counted.
        small.checkboxPb_Click(small, EventArgs.Empty);
        Assert.True(small.Checked);
        small.CheckCheckBox(false, true);
        Assert.False(small.Checked);
        Assert.Equal(2, smallChanges);
        small.SetEnabled(false);
        Assert.False(small.CheckFalseCB.Enabled);

        int bigFocus = 0, smallFocus = 0;
        big.CheckBoxGotFocus += delegate { bigFocus++; };
        big.CheckBoxLostFocus += delegate { bigFocus++; };
        small.CheckBoxGotFocus += delegate { smallFocus++; };
        small.CheckBoxLostFocus += delegate { smallFocus++; };
        // Focus events on the inner CheckFalseCB must surface as the outer control's
        // CheckBoxGotFocus and CheckBoxLostFocus, one each per box.
        Raise(big.CheckFalseCB, "OnGotFocus", EventArgs.Empty);
        Raise(big.CheckFalseCB, "OnLostFocus", EventArgs.Empty);
        Raise(small.CheckFalseCB, "OnGotFocus", EventArgs.Empty);
        Raise(small.CheckFalseCB, "OnLostFocus", EventArgs.Empty);
        Assert.Equal(2, bigFocus);
        Assert.Equal(2, smallFocus);
    }

    [Fact]
    public void TheRadioButtonChecksAndReportsIt()
    {
        CustomRadioButton radio = new CustomRadioButton();
        int changes = 0;
        radio.RadioCheckChanged += delegate { changes++; };

        radio.CheckRadio(true);
        Assert.True(radio.Checked);
        Assert.Equal(1, changes);
        radio.CheckRadio(false);
        Assert.False(radio.Checked);
        Assert.Equal(2, changes);
        // Unchecking a radio button that is already unchecked raises no third event.
        radio.CheckRadio(false);
        Assert.Equal(2, changes);
    }

    [Fact]
    public void TheCalendarAddsItsArrowOnlyOnce()
    {
        CalendarOverride calendar = new CalendarOverride();
        int before = calendar.Controls.Count;
        using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(10, 10))
        using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
        {
            // Painting twice must not add the extra child control a second time.
            Raise(calendar, "OnPaint", new PaintEventArgs(graphics, new System.Drawing.Rectangle(0, 0, 10, 10)));
            Raise(calendar, "OnPaint", new PaintEventArgs(graphics, new System.Drawing.Rectangle(0, 0, 10, 10)));
        }
        Assert.Equal(before + 1, calendar.Controls.Count);
    }

    [Fact]
    public void TheImageButtonReportsAClickOnlyWhenItsThreeImagesAreSet()
    {
        CustomImageButton button = new CustomImageButton();
        int clicks = 0;
        button.OnUserControlButtonClicked += delegate { clicks++; };
        MethodInfo click = typeof(CustomImageButton).GetMethod("OnButtonClicked", BindingFlags.Instance | BindingFlags.NonPublic);

        // A new button already has its three images, so the first click is reported; clearing
        // DownImage stops the next one.
        click.Invoke(button, new object[] { null, EventArgs.Empty });
        Assert.Equal(1, clicks);
        button.DownImage = null;
        click.Invoke(button, new object[] { null, EventArgs.Empty });
        Assert.Equal(1, clicks);
    }
}
