/*
 * A small borderless window, centred on screen and kept out of the taskbar, whose single label
 * fills it so its text stays centred. setEstado picks one of two fixed waiting texts and
 * setMensaje shows any other text; each call overwrites the last.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BELDETOR.Biometria.Util
{
    /// <summary>
    /// A borderless form with one label, shown while the control loads, unloads or reports a status.
    /// </summary>
    public class frmWait : Form
    {
        public enum TipoEstado { Cargando, Descargando }

        private Label lblEstado = new Label() { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };

        public frmWait()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ShowInTaskbar = false;
            this.Size = new Size(320, 80);
            this.Controls.Add(lblEstado);
        }

        public void setEstado(TipoEstado estado)
        {
            // Any value other than Cargando gives the unloading text.
            lblEstado.Text = estado == TipoEstado.Cargando ? "Cargando, espere por favor..." : "Descargando, espere por favor...";
        }

        public void setMensaje(string mensaje)
        {
            lblEstado.Text = mensaje;
        }
    }
}
