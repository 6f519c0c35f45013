/*
 * Exceptions whose Description is just the Message given at construction; FatalException is what
 * Utils.ObtainLicenses throws, and catching AbstractException takes either kind.
 */
using System;

namespace BELDETOR.Framework.Exceptions
{
    public abstract class AbstractException : Exception
    {
        protected AbstractException(string description) : base(description) { }

        public string Description
        {
            get { return Message; }
        }
    }

    public class FatalException : AbstractException
    {
        public FatalException(string description) : base(description) { }
    }

    public class FatalErrorException : AbstractException
    {
        public FatalErrorException(string description) : base(description) { }
    }
}
