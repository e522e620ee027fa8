using System.Windows.Forms;

namespace FourthView
{
    /// <summary>
    /// Whatever draws here must cover the whole client area, since nothing erases it first.
    /// </summary>
    public class DXControl : Control
    {
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // Overrides the painting of the background to avoid the default gray
            // that we don't need.
        }
    }

}
