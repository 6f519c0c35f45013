/*
 * Checks that Huella's constructor fails while every licence is refused, and checks both branches
 * of Utils.GetErrorDescription.
 */
using System.Windows.Forms;
using BELDETOR.Biometria.Inscripcion;
using BELDETOR.Biometria.Util;
using BELDETOR.Framework.Exceptions;
using BELDETOR.Framework.Util.Constants;
using Neurotec.Biometrics.Gui;
using Xunit;

namespace BELDETOR.Tests
{
    public class HuellaTests
    {
        [Fact]
        public void CreatingOnAHostFormStopsAtTheLicenceCheckWithTheDeviceErrorStatus()
        {
            Form forma = new Form();
            NFingerView picResultado = new NFingerView();
            TextBox txtResultado = new TextBox();
            TextBox txtId = new TextBox();

            Assert.Throws<FatalException>(() => new Huella(ref forma, ref picResultado, ref txtResultado, ref txtId, BiometricSubjectType.Persona));
            // The expected text starts with 6, the value of Utils.ErrorHuella.Error_Dispositivo,
            // and contains the same message that Utils.ObtainLicenses gives its FatalException.
            Assert.Equal("6@Error Inicializando el Lector Biométrico No se pudieron obtener las licencias de los componentes de huella dactilar@0@@0@0", txtResultado.Text);
        }

        [Fact]
        public void GetErrorDescriptionGivesTheCallersTextElseTheCodesOwn()
        {
            Assert.Equal("Huella Enrolada Previamente", Utils.GetErrorDescription(Utils.ErrorHuella.Enrolamiento_Con_Duplicado_Encontrado, "Huella Enrolada Previamente"));
            // An empty caller text falls back to the code's own description.
            Assert.Equal("Huella no identificada", Utils.GetErrorDescription(Utils.ErrorHuella.No_Identificado, ""));
        }
    }
}
