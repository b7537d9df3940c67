/*
 * A MonthCalendar subclass whose painting is replaced so that, on its first paint, a 30 by 30
 * picture box showing the down-arrow resource is placed at (10, 10) as a child and brought to the
 * front. Click and mouse-down events are passed straight to the base calendar.
 */
using System;
using System.Drawing;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace CustomControls
{
  public partial class CalendarOverride : System.Windows.Forms.MonthCalendar
  {
      private System.ComponentModel.IContainer components = null;
      private System.Windows.Forms.PictureBox arrowPB;

      public CalendarOverride()
      {
          this.InitializeComponent();
      }

	  protected override void OnClick(EventArgs e)
	  {
      base.OnClick(e);
    }

	  protected override void OnMouseDown(MouseEventArgs e)
	  {
      base.OnMouseDown(e);
    }

	  /// <summary>
	  /// The base paint is not called here, so only the arrow picture box is added, on the first
	  /// paint.
	  /// </summary>
	  protected override void OnPaint(PaintEventArgs e)
	  {
			// Once the picture box exists, every later paint returns here, so the box is created
			// and added to Controls only once.
			if (arrowPB != null)
				return;
			arrowPB = new System.Windows.Forms.PictureBox();
			arrowPB.Location = new System.Drawing.Point(10, 10);
			arrowPB.Width = 30;
			arrowPB.Height = 30;
			arrowPB.Image = Resource.downarrow;
			this.Controls.Add(arrowPB);
    arrowPB.BringToFront();
  }

	  protected override void Dispose(bool disposing)
	  {
      // components is created in the designer part's InitializeComponent and is released only on
      // an explicit Dispose, not from the finalizer path.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

  }
}
