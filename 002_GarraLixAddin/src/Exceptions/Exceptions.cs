using System;

namespace GarraLix.Addin.Exceptions
{
    /// <summary>
    /// Thrown when a range chosen for publishing cannot be used.
    /// </summary>
    public class InvalidPublicationRangeException : Exception
    {
        public InvalidPublicationRangeException(string message) : base(message) { } 
    }

    /// <summary>
    /// Thrown when a range chosen for a subscription cannot be used.
    /// </summary>
    public class InvalidSubscriptionRangeException : Exception
    {
        public InvalidSubscriptionRangeException(string message) : base(message) { } 
    }
}
