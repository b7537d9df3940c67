/*
 * A UserControl that draws a four-sided border, with its own colour per side and a shared width
 * and inset, and then a grid of black filled cells over it. The grid is computed once in the
 * constructor, after a private MonthCalendar has been queried for its display range. Each border
 * property setter stores its value and invalidates the control, so the next OnPaint uses it. The
 * inner calendar is never added to Controls and is never shown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Drawing2D;


namespace CustomControls
{
    public class CustomCalender : UserControl
    {

        #region variables

        private int yLength;
        private int xLength;
        private int borderSize;
        private Color topBorderColour, rightBorderColour, bottomBorderColour, leftBorderColour;
        /// <summary>
        /// Inset in pixels from every edge. At 0 the top and left lines sit on the control's outer
        /// edge.
        /// </summary>
        private int borderOffset = 0;

        MonthCalendar mc ;
        short[] rows;
        short[] cols;
        /// <summary>
        /// Filled by setupCalender and painted by OnPaint in the order they were added.
        /// </summary>
        List<Rectangle> rectangles;
        #endregion

        #region Constructor and InitializeComponent

        public CustomCalender()
        {
            this.InitializeComponent();
            // ResizeRedraw repaints the whole control on resize, so border lines that depend on
            // Width and Height follow the new size. The other two styles draw into a buffer in a
            // single pass to reduce flicker.
            this.SetStyle(ControlStyles.ResizeRedraw, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            


                topBorderColour = Color.FromArgb(24, 24, 24);
                rightBorderColour = Color.FromArgb(79, 79, 79);
                bottomBorderColour = Color.FromArgb(79, 79, 79);
                leftBorderColour = Color.FromArgb(24, 24, 24);

            xLength = 200;
            yLength = 200;
            borderSize = 1;
             // mc and rectangles must both exist before setupCalender runs, because it reads mc's
             // display range and appends to rectangles.
             mc = new MonthCalendar();
            BackColor = Color.FromArgb(43, 43, 43);
            rectangles = new List<Rectangle>();
            // Runs only once, so the cell grid keeps fixed pixel positions and does not follow
            // later resizes.
            setupCalender();
        }

        //Designer controlled methods
        private void InitializeComponent()
        {
          this.SuspendLayout();
          //
          // CustomCalender
          //
          this.Name = "CustomCalender";
          this.ResumeLayout(false);

        }
       
        #endregion
        #region Setup Methods
        private void setupCalender()
        {
           // With false, the range also covers the leading and trailing days of neighbouring
           // months that the grid shows, not just the fully shown months.
           SelectionRange displayRange = mc.GetDisplayRange(false);

           DateTime start = displayRange.Start;
           DateTime end = displayRange.End;
           string firstDay =  start.DayOfWeek.ToString(); 

           // Builds 7 columns by 5 rows, 35 cells of 20 by 30 on a 22 by 32 pitch, which leaves a
           // 2 pixel gap. For example, x = 3, y = 2 gives a cell at (66, 64). Cells are added
           // column by column, so list index = x * 5 + y.
           for (int x = 0; x < 7; x++)
           {
               for (int y= 0; y<5; y++)
               {
                   Rectangle tempRect = new Rectangle(x * 22, y  * 32, 20, 30);

                   rectangles.Add(tempRect);
               }

           }
        }
        #endregion
        #region Properites


        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(true)]
        [DefaultValue(false)]
        [Category("Behavior"), Description("BorderColourTop")]
        public Color BorderColourTop
        {
            get
            {
                return topBorderColour;
            }
            set
            {
                topBorderColour = value;
                // Invalidate queues a repaint, so the new colour shows on the next OnPaint. The
                // other border setters below do the same.
                this.Invalidate();
            }
        }

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(true)]
        [DefaultValue(false)]
        [Category("Behavior"), Description("BorderColourRight")]
        public Color BorderColourRight
        {
            get
            {
                return rightBorderColour;
            }
            set
            {
                rightBorderColour = value;
                this.Invalidate();
            }
        }

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(true)]
        [DefaultValue(false)]
        [Category("Behavior"), Description("BorderColourBottom")]
        public Color BorderColourBottom
        {
            get
            {
                return bottomBorderColour;
            }
            set
            {
                bottomBorderColour = value;
                this.Invalidate();
            }
        }

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(true)]
        [DefaultValue(false)]
        [Category("Behavior"), Description("BorderColourLeft")]
        public Color BorderColourLeft
        {
            get
            {
                return leftBorderColour;
            }
            set
            {
                leftBorderColour = value;
                this.Invalidate();
            }
        }

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(true)]
        [DefaultValue(false)]
        [Category("Behavior"), Description("BorderSize")]
        public int BorderSize
        {
            get
            {
                return borderSize;
            }
            set
            {
                // Used as the pen width and also subtracted from the right and bottom edge
                // positions. The value is stored without any range check.
                borderSize = value;
                this.Invalidate();
            }
        }

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(true)]
        [DefaultValue(false)]
        [Category("Behavior"), Description("BorderOffset")]
        public int BorderOffset
        {
            get
            {
                return borderOffset;
            }
            set
            {
                borderOffset = value;
                this.Invalidate();
            }
        }

        #endregion
        #region Event Handlers
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            e.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
            
            Brush textbrush = new SolidBrush(Color.FromArgb(222, 222, 222));

            Graphics graphics = e.Graphics;

            // A single pen is reused for all four edges, and its colour is changed before each
            // DrawLine. It is created on every paint and disposed at the end.
            Pen pen = new Pen(topBorderColour);
            pen.Width = borderSize;

            //draw border - top
            graphics.DrawLine(pen, borderOffset, borderOffset, Width, borderOffset);
            //right 
            pen.Color = rightBorderColour;
            // The right edge sits at Width - borderOffset - borderSize, so a positive offset moves
            // it inward, as it does the other edges.
            graphics.DrawLine(pen, Width - borderOffset- borderSize, borderOffset, Width - borderOffset- borderSize, Height);
            // bottom 
            pen.Color = bottomBorderColour;
            // For Height = 100, offset 0 and size 1, y = 100 - 0 - 1 = 99, which is the last
            // visible pixel row.
            graphics.DrawLine(pen, borderOffset, Height - borderOffset-borderSize, Width, Height - borderOffset-borderSize);
            //left 
            pen.Color = leftBorderColour;
            // The top and left lines start at borderOffset but run all the way to Width or Height,
            // so their far ends are not inset.
            graphics.DrawLine(pen, borderOffset, borderOffset, borderOffset, Height);

            Brush color = new SolidBrush(Color.Black);
            // Cells are painted after the border, so they cover it where they overlap. The first
            // cell, at (0, 0), covers the top-left corner.
            foreach  (Rectangle rect in rectangles)
            { 
                graphics.FillRectangle(color, rect);
            }

            // This line is drawn with the pen still set to leftBorderColour and borderSize width.
            graphics.DrawLine(pen, 1, 1, 45,65);

            pen.Dispose();
            textbrush.Dispose();
            color.Dispose();
        }
        #endregion
    }
}
