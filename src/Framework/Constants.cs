/*
 * Modes and subject kinds a host passes when it creates and activates Huella.
 */
namespace BELDETOR.Framework.Util.Constants
{
    public enum BiometricMode { Inscripcion, VerificacionM1, VerificacionM1N }

    public enum BiometricSubjectType { Bebe, Persona, Personal }
}
