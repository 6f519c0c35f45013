/*
 * Holds the result codes of a fingerprint operation with their default texts. ObtainLicenses and
 * ReleaseLicenses bracket use of the SDK's extraction, matching and scanner components, passing
 * the same component list to each call.
 */
using BELDETOR.Framework.Exceptions;
using Neurotec.Licensing;

namespace BELDETOR.Biometria.Util
{
    public class Utils
    {
        public enum ErrorHuella
        {
            /// <summary>
            /// Numbering starts at 1, so the last code, Error_Dispositivo, is 6.
            /// </summary>
            Identificado = 1,
            No_Identificado,
            Identificacion_Cancelada,
            Enrolamiento_Sin_Id,
            Enrolamiento_Con_Duplicado_Encontrado,
            Error_Dispositivo
        }

        private const string Componentes = "FingerExtraction,FingerMatching,FingerScanner";

        public static string GetErrorDescription(ErrorHuella errorCode, string defaultDescription)
        {
            // A non-empty caller text wins: (Enrolamiento_Con_Duplicado_Encontrado, "Huella
            // Enrolada Previamente") returns that text, while (No_Identificado, "") returns
            // "Huella no identificada".
            if (!string.IsNullOrEmpty(defaultDescription)) return defaultDescription;
            switch (errorCode)
            {
                case ErrorHuella.Identificado: return "Huella identificada";
                case ErrorHuella.No_Identificado: return "Huella no identificada";
                case ErrorHuella.Identificacion_Cancelada: return "Identificación cancelada";
                case ErrorHuella.Enrolamiento_Sin_Id: return "Enrolamiento sin identificador";
                case ErrorHuella.Enrolamiento_Con_Duplicado_Encontrado: return "Enrolamiento con duplicado encontrado";
                // Error_Dispositivo and any value outside the enum end up here.
                default: return "Error en el dispositivo";
            }
        }

        public static void ObtainLicenses()
        {
            if (!LicenseService.Obtain(Componentes))
                throw new FatalException("No se pudieron obtener las licencias de los componentes de huella dactilar");
        }

        public static void ReleaseLicenses()
        {
            LicenseService.Release(Componentes);
        }
    }
}
