/*
 * Draws a frame of four single-colour lines on a transparent background: top, right, bottom and
 * left, each with its own colour. BorderSize sets the line width and BorderOffset sets their inset
 * from the edges. Every setter calls Invalidate, so OnPaint redraws with the new value, and
 * ResizeRedraw makes a resize repaint the whole control.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace CustomControls
{
	/// <summary>
	/// Summary description for CustomFrame.
	/// </summary>
	public class CustomFrame : System.Windows.Forms.UserControl
	{

		#region construct initialize destruct
		/// <summary>
		/// Sets the paint styles first, then the defaults: one-pixel lines with darker top and left
		/// colours and lighter right and bottom colours.
		/// </summary>
		public CustomFrame()
		{
			InitializeComponent();

			// This UserControl class inherits from the the standard Winforms.
			// UserControl. The following 2 lines are required to fix trashing:
			SetStyle(ControlStyles.ResizeRedraw,true);
			SetStyle(ControlStyles.AllPaintingInWmPaint,true);
			// Double buffering removes much of the flicker that emerges.
			SetStyle(ControlStyles.DoubleBuffer,true);

			// Create Defaults
			this.topBorderColour = System.Drawing.Color.FromArgb(24,24,24); //black;
			this.rightBorderColour = System.Drawing.Color.FromArgb(79,79,79); //grey;
			this.bottomBorderColour = System.Drawing.Color.FromArgb(79,79,79); //grey;
			this.leftBorderColour = System.Drawing.Color.FromArgb(24,24,24); //black;

			this.xLength = 200;
			this.yLength = 200;
			this.borderSize = 1;
			this.BackColor = Color.Transparent;

		}

		
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// CustomFrame
			// 
			this.Name = "CustomFrame";
			this.ResumeLayout(false);
		}
		#endregion

		#endregion

		#region Properties
		private int yLength;
		private int xLength;
		private int borderSize;
		/// <summary>
		/// Pixels each line is moved in from its edge. At 0 the lines sit on the outermost pixels.
		/// </summary>
		private int borderOffset = 0;
		private System.Drawing.Color topBorderColour;
		private System.Drawing.Color rightBorderColour;
		private System.Drawing.Color bottomBorderColour;
		private System.Drawing.Color leftBorderColour;


		/// <summary>
		/// Each colour setter stores the value and invalidates, so the line changes on the next
		/// paint.
		/// </summary>
		[Category("Behavior")]
		[Description("BorderColourTop")]
		[EditorBrowsable(EditorBrowsableState.Always), Browsable(true)]
		[DefaultValue(false)]
		public Color BorderColourTop
		{
			get
			{
				return this.topBorderColour; 
			}
			set
			{
				this.topBorderColour = value; 
				this.Invalidate();
			}
		}

		[Category("Behavior")]
		[Description("BorderColourRight")]
		[EditorBrowsable(EditorBrowsableState.Always), Browsable(true)]
		[DefaultValue(false)]
		public Color BorderColourRight
		{
			get{ return this.rightBorderColour; }
			set{ this.rightBorderColour = value; this.Invalidate();}
		}
		[Category("Behavior")]
		[Description("BorderColourBottom")]
		[EditorBrowsable(EditorBrowsableState.Always), Browsable(true)]
		[DefaultValue(false)]
		public Color BorderColourBottom
		{
			get{ return this.bottomBorderColour; }
			set{ this.bottomBorderColour = value; this.Invalidate();}
		}
		[Category("Behavior")]
		[Description("BorderColourLeft")]
		[EditorBrowsable(EditorBrowsableState.Always), Browsable(true)]
		[DefaultValue(false)]
		public Color BorderColourLeft
		{
			get{ return this.leftBorderColour; }
			set{ this.leftBorderColour = value; this.Invalidate();}
		}

		[Category("Behavior")]
		[Description("BorderSize")]
		[EditorBrowsable(EditorBrowsableState.Always), Browsable(true)]
		[DefaultValue(false)]
		public int BorderSize
		{
			get{ return this.borderSize; }
			// Used as the pen width, and also subtracted when placing the right and bottom lines.
			set{ this.borderSize = value; this.Invalidate();}
		}

		[Category("Behavior")]
		[Description("BorderOffset")]
		[EditorBrowsable(EditorBrowsableState.Always), Browsable(true)]
		[DefaultValue(false)]
		public int BorderOffset
		{
			get{ return this.borderOffset; }
			set{ this.borderOffset = value; this.Invalidate();}
		}
		#endregion

		#region OnPaint
		/// <summary>
		/// Builds one pen per paint and recolours it between lines. For a 200x200 control with
		/// BorderSize 1 and BorderOffset 0, the lines run along y=0, x=199, y=199 and x=0.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
			Brush bgrBrush = new SolidBrush(Color.FromArgb(222, 222, 222));
			Graphics g = e.Graphics;
			Pen borderpen = new Pen(this.topBorderColour);
			borderpen.Width = borderSize;
			// The top and bottom lines run to this.Width, and the right and left lines run to
			// this.Height, so the offset insets only their starting ends.
			g.DrawLine(borderpen,this.borderOffset,this.borderOffset,this.Width,this.borderOffset);


			// Right border
			borderpen.Color = rightBorderColour;
			// A positive offset moves this line inward, as it does top and left. Offset 2 on a
			// 200-wide control puts it at x=197.
			g.DrawLine(borderpen, this.Width - borderOffset - borderSize, this.borderOffset,this.Width - borderOffset - borderSize,this.Height);

			// Bottom Border
			borderpen.Color = bottomBorderColour;
			g.DrawLine(borderpen, this.borderOffset ,this.Height - this.borderOffset - borderSize,this.Width,this.Height - borderOffset - borderSize);

			// Left Border
			borderpen.Color = leftBorderColour;
			g.DrawLine(borderpen,borderOffset,this.borderOffset,borderOffset,this.Height);

			// The pen and brush are created anew on every paint and released here.
			borderpen.Dispose();
			bgrBrush.Dispose();

		}
		#endregion
	
	}
}
