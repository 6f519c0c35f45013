// Stand-in for the fingerprint SDK's finger view, which can't be had here: a control that draws
// its finger's image.
using System.Windows.Forms;

namespace Neurotec.Biometrics.Gui
{
    public enum ShownImage { Original, Result }

    public class NFingerView : Control
    {
        public NFinger Finger { get; set; }
        public ShownImage ShownImage { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (Finger != null && Finger.Image != null) e.Graphics.DrawImage(Finger.Image, ClientRectangle);
        }
    }
}
