/*
 * Maps each row of hd_huella_digital to an HDDigitalHuellaDto by column ordinal, so the SELECT
 * order (CURP, hand, finger, print bytes) must stay in step with the indexes in Leer.
 */
using System.Data;
using BELDETOR.Dto.HuellaDigital;

namespace BELDETOR.Command.Huella_Digital
{
    /// <summary>
    /// Every stored print of babies and persons.
    /// </summary>
    public class HDBuscaHuellaCmd : ConsultaHuellasCmd<HDDigitalHuellaDto>
    {
        public HDBuscaHuellaCmd() : base("SELECT scurp, imano, idedo, bhuella FROM hd_huella_digital") { }

        protected override HDDigitalHuellaDto Leer(IDataRecord fila)
        {
            return new HDDigitalHuellaDto { sCURP = fila.GetString(0), iMano = fila.GetInt32(1), iDedo = fila.GetInt32(2), bHuella = (byte[])fila[3] };
        }
    }
}
