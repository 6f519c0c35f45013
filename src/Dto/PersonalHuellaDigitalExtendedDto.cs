/*
 * One staff print row; bHuella starts as an empty array rather than null.
 */
namespace BELDETOR.Dto.Personal
{
    public class PersonalHuellaDigitalExtendedDto
    {
        public string sCurp { get; set; }
        public int icveMano { get; set; }
        public int icveDedo { get; set; }
        public byte[] bHuella { get; set; } = new byte[0];
    }
}
