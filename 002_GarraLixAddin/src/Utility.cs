using System;

namespace GarraLix.Addin
{
    /// <summary>
    /// Small helpers used throughout the add-in.
    /// </summary>
    public sealed class Utility
    {
        private Utility()
        {
        }

        public static bool IsNullOrEmpty(string value)
        {
            return value == null || value.Length == 0;
        }

        /// <summary>
        /// Throws when the condition is false; the message is built from format and args.
        /// </summary>
        public static void Verify(bool condition, string format, params object[] args)
        {
            if (!condition)
            {
                throw new ApplicationException(args == null || args.Length == 0 ? format : string.Format(format, args));
            }
        }
    }
}
