/*
 * A Label that adds an extended window style bit when it is created and paints no background of
 * its own.
 */
using System.Windows.Forms;
namespace SytaVanUSBSecure
{
    class TransparentLabel : Label
    {
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                createParams.ExStyle |= 0x20;
                return createParams;
            }
        }
        /// <summary>
        /// The empty body means no background fill covers what lies behind.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        { }
    }
}
