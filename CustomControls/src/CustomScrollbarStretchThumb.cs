/*
 * Draws and drives a vertical scroll bar whose thumb length reflects how much of the range one
 * LargeChange covers. Everything is painted by hand: the geometry properties compute the arrow
 * strips, the channel and the thumb from the current size and values each time they are read, and
 * painting and hit-testing share those results. A left press on an arrow or the channel moves
 * Value by a step, and a press on the thumb starts a drag. The drag continues through mouse moves
 * until the button is released. Every change goes through the Value setter, which clamps to
 * Minimum..Maximum and raises Scroll only when the value actually changes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CustomControls
{
    /// <summary>
    /// A vertical scroll bar: an up arrow, a channel with a thumb whose length stretches with
    /// LargeChange against the range, and a down arrow.
    /// </summary>
    [Designer(typeof(ScrollbarControlDesigner))]
    public class CustomScrollbarStretchThumb : UserControl
    {
        private int minimum = 0;
        private int maximum = 100;
        private int largeChange = 10;
        /// <summary>
        /// A float, but the arrows round it to a whole step, so a value below 0.5 makes the arrows
        /// do nothing.
        /// </summary>
        private float smallChange = 1F;
        private int value = 0;
        /// <summary>
        /// Only shortens the track the thumb moves along; the painted channel keeps its full
        /// height.
        /// </summary>
        private int fineAdjust = 0;
        private Color channelColor = Color.FromArgb(43, 43, 43);
        private Image upArrowImage;
        private Image downArrowImage;

        /// <summary>
        /// Set by a press on the thumb and cleared by any mouse release; while it is set, mouse
        /// moves reposition Value.
        /// </summary>
        private bool thumbDragging = false;
        /// <summary>
        /// Distance from the thumb's top to the point where it was grabbed, so the thumb does not
        /// jump to the pointer during a drag.
        /// </summary>
        private int thumbDragOffset = 0;

        /// <summary>
        /// Occurs whenever Value changes, whether by the arrows, the channel, the thumb or code.
        /// </summary>
        public new event EventHandler Scroll;

        public CustomScrollbarStretchThumb()
        {
            // UserPaint with double buffering gives flicker-free painting, and ResizeRedraw is
            // needed because all geometry comes from Width and Height.
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
            this.Width = 19;
        }

        #region Properties

        [Category("Appearance")]
        public Color ChannelColor
        {
            get { return channelColor; }
            set { channelColor = value; Invalidate(); }
        }

        [Category("Appearance")]
        public Image UpArrowImage
        {
            get { return upArrowImage; }
            set { upArrowImage = value; Invalidate(); }
        }

        [Category("Appearance")]
        public Image DownArrowImage
        {
            get { return downArrowImage; }
            set { downArrowImage = value; Invalidate(); }
        }

        /// <summary>
        /// Pixels taken off the channel's length before the thumb's place is worked out.
        /// </summary>
        [Category("Behavior")]
        public int FineAdjust
        {
            get { return fineAdjust; }
            set { fineAdjust = value; Invalidate(); }
        }

        [Category("Behavior")]
        public int Minimum
        {
            get { return minimum; }
            set
            {
                minimum = value;
                if (maximum < minimum) maximum = minimum;
                // Reassigning the stored value runs it through the clamping setter again, which
                // can move it into the new range and raise Scroll.
                Value = this.value;
                Invalidate();
            }
        }

        [Category("Behavior")]
        public int Maximum
        {
            get { return maximum; }
            set
            {
                maximum = value;
                if (minimum > maximum) minimum = maximum;
                Value = this.value;
                Invalidate();
            }
        }

        [Category("Behavior")]
        public int LargeChange
        {
            get { return largeChange; }
            // Not clamped, so a zero or negative LargeChange reaches the thumb-size formula, which
            // treats it as zero.
            set { largeChange = value; Invalidate(); }
        }

        [Category("Behavior")]
        public float SmallChange
        {
            get { return smallChange; }
            set { smallChange = value; }
        }

        /// <summary>
        /// Kept within Minimum..Maximum; a change raises Scroll.
        /// </summary>
        [Category("Behavior")]
        public int Value
        {
            get { return value; }
            set
            {
                // Clamps first, so setting 150 with Maximum 100 stores 100.
                int newValue = Math.Max(minimum, Math.Min(maximum, value));
                // An unchanged result neither repaints nor raises Scroll.
                if (newValue != this.value)
                {
                    this.value = newValue;
                    Invalidate();
                    if (Scroll != null)
                    {
                        Scroll(this, EventArgs.Empty);
                    }
                }
            }
        }

        #endregion

        #region Geometry

        private int ArrowHeight
        {
            // Each arrow is square at the control's width but never more than a third of the
            // height, so a short bar still leaves room for the channel.
            get { return Math.Min(Width, Height / 3); }
        }

        private Rectangle ChannelRectangle
        {
            get { return new Rectangle(0, ArrowHeight, Width, Math.Max(0, Height - 2 * ArrowHeight)); }
        }

        private Rectangle ThumbRectangle
        {
            get
            {
                Rectangle channel = ChannelRectangle;
                int track = Math.Max(0, channel.Height - fineAdjust);
                int range = maximum - minimum;
                // Thumb size is track × LargeChange / (range + LargeChange). With height 200,
                // width 19, range 0..100 and LargeChange 20, ArrowHeight is 19 and the track is
                // 162, giving 162 × 20 / 120 = 27 pixels. When range + LargeChange is zero or
                // less, the thumb fills the whole track.
                int thumbHeight = range + largeChange <= 0 ? track : (int)((long)track * Math.Max(largeChange, 0) / (range + Math.Max(largeChange, 0)));
                // The thumb is kept at least 10 pixels long but never longer than the track, so a
                // track under 10 pixels is filled completely.
                thumbHeight = Math.Min(track, Math.Max(10, thumbHeight));
                // The thumb's top moves over the track minus the thumb. Continuing the example
                // with Value 50: (162 − 27) × 50 / 100 = 67, so the thumb starts at 19 + 67 = 86.
                // An empty range keeps it at the top and avoids a division by zero.
                int top = range == 0 ? 0 : (int)((long)(track - thumbHeight) * (value - minimum) / range);
                return new Rectangle(0, channel.Top + top, Width, thumbHeight);
            }
        }

        #endregion

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            using (SolidBrush channelBrush = new SolidBrush(channelColor))
            {
                g.FillRectangle(channelBrush, ChannelRectangle);
            }
            // The thumb is a lighter shade of the channel colour, painted over the channel.
            using (SolidBrush thumbBrush = new SolidBrush(ControlPaint.Light(channelColor)))
            {
                g.FillRectangle(thumbBrush, ThumbRectangle);
            }
            // The arrows are optional images drawn last over the top and bottom strips. Without an
            // image, that strip stays unpainted.
            if (upArrowImage != null)
            {
                g.DrawImage(upArrowImage, new Rectangle(0, 0, Width, ArrowHeight));
            }
            if (downArrowImage != null)
            {
                g.DrawImage(downArrowImage, new Rectangle(0, Height - ArrowHeight, Width, ArrowHeight));
            }
        }

        /// <summary>
        /// The arrows move by SmallChange, the channel either side of the thumb by LargeChange,
        /// and a press on the thumb starts a drag.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            Rectangle thumb = ThumbRectangle;
            // Checked in this order: arrows first, then the channel above or below the thumb. Any
            // remaining point lies on the thumb.
            if (e.Y < ArrowHeight)
            {
                // Math.Round rounds halves to even, so a SmallChange of 2.5 steps by 2.
                Value = value - (int)Math.Round(smallChange);
            }
            else if (e.Y >= Height - ArrowHeight)
            {
                Value = value + (int)Math.Round(smallChange);
            }
            else if (e.Y < thumb.Top)
            {
                Value = value - largeChange;
            }
            else if (e.Y >= thumb.Bottom)
            {
                Value = value + largeChange;
            }
            else
            {
                thumbDragging = true;
                thumbDragOffset = e.Y - thumb.Top;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (thumbDragging)
            {
                Rectangle channel = ChannelRectangle;
                // Travel is the track minus the thumb length. It is at least 1, so a thumb that
                // fills the track cannot cause a division by zero.
                int travel = Math.Max(1, channel.Height - fineAdjust - ThumbRectangle.Height);
                int offset = e.Y - thumbDragOffset - channel.Top;
                // Maps the thumb's top back to a value. With a thumb grabbed 5 pixels down and the
                // pointer at Y 91: offset = 91 − 5 − 19 = 67, and Value = 67 × 100 / 135 = 49.
                // Dragging past either end is clamped by the setter.
                Value = minimum + (int)((long)offset * (maximum - minimum) / travel);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            thumbDragging = false;
        }
    }
}
