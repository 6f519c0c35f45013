using System;
using System.Windows.Forms;
using BELDETOR.Biometria.Inscripcion;
using BELDETOR.Framework.Exceptions;
using BELDETOR.Framework.Util.Constants;
using Neurotec.Biometrics.Gui;

namespace BELDETOR.Ejemplo
{
    /// <summary>
    /// The shortest host form: it creates Huella with the controls it asks for, activates it in the
    /// mode given (Inscripcion, VerificacionM1 or VerificacionM1N; VerificacionM1N by default) and
    /// shows the result TextBox.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            BiometricMode modo = args.Length > 0 ? (BiometricMode)Enum.Parse(typeof(BiometricMode), args[0]) : BiometricMode.VerificacionM1N;
            Form forma = new Form() { Text = "Huella - " + modo, Width = 640, Height = 420 };
            NFingerView picResultado = new NFingerView() { Left = 10, Top = 10, Width = 200, Height = 260 };
            TextBox txtId = new TextBox() { Left = 220, Top = 10, Width = 390 };
            Label lblMensaje = new Label() { Name = "lblMensaje", Left = 220, Top = 40, Width = 390, Height = 40 };
            TextBox txtResultado = new TextBox() { Left = 10, Top = 280, Width = 600, Height = 90, Multiline = true, ReadOnly = true };
            forma.Controls.AddRange(new Control[] { picResultado, txtId, lblMensaje, txtResultado });
            try
            {
                Huella huella = new Huella(ref forma, ref picResultado, ref txtResultado, ref txtId, BiometricSubjectType.Persona);
                forma.Controls.Add(huella);
                huella.activate(modo);
            }
            catch (AbstractException ex)
            {
                lblMensaje.Text = ex.Description;
            }
            Application.Run(forma);
        }
    }
}
