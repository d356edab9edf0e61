/*
 * Defines an exception type carrying only a message, which goes straight to the base Exception.
 */
using System;

namespace ValdaNor.Utils.Exceptions
{
    public class ManagedException : Exception
    {
        public ManagedException(string errorMessage)
            : base(errorMessage)
        {
        }
    }
}
