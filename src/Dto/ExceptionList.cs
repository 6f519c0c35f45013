using System;
using System.Collections.Generic;

namespace BELDETOR.Dto
{
    /// <summary>
    /// The exceptions a command met while it ran.
    /// </summary>
    public class ExceptionList : List<Exception> { }
}
