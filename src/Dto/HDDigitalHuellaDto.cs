/*
 * One stored print row; bHuella starts as an empty array rather than null.
 */
namespace BELDETOR.Dto.HuellaDigital
{
    public class HDDigitalHuellaDto
    {
        public string sCURP { get; set; }
        public int iMano { get; set; }
        public int iDedo { get; set; }
        public byte[] bHuella { get; set; } = new byte[0];
    }
}
