// Stand-in for the NF-e library's NFe.Exceptions (NFe.Exceptions): the library's exception and the Guard that throws it.
using System;

namespace NFe.Exceptions
{
    public class NFeException : Exception
    {
        public NFeException(string message) : base(message)
        {
        }
    }

    public static class Guard
    {
        public static void Against<TException>(bool assertion, string message) where TException : Exception
        {
            if (assertion)
                throw (TException)Activator.CreateInstance(typeof(TException), message);
        }
    }
}
