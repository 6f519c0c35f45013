/*
 * Maps each row of personal_huella_digital to a PersonalHuellaDigitalExtendedDto by column
 * ordinal, so the SELECT order must match Leer's indexes; a NULL in any column makes its getter or
 * cast throw, which Execute turns into an error and an empty result.
 */
using System.Data;
using BELDETOR.Dto.Personal;

namespace BELDETOR.Command.Personal
{
    /// <summary>
    /// Every stored print of the staff.
    /// </summary>
    public class PersonalObtenerHuellasCmd : ConsultaHuellasCmd<PersonalHuellaDigitalExtendedDto>
    {
        public PersonalObtenerHuellasCmd() : base("SELECT scurp, icvemano, icvededo, bhuella FROM personal_huella_digital") { }

        protected override PersonalHuellaDigitalExtendedDto Leer(IDataRecord fila)
        {
            return new PersonalHuellaDigitalExtendedDto { sCurp = fila.GetString(0), icveMano = fila.GetInt32(1), icveDedo = fila.GetInt32(2), bHuella = (byte[])fila[3] };
        }
    }
}
