/*
 * Exception types for the add-in. Two carry only a message about an invalid publication or
 * subscription range. PublicationResultException also carries a result code and a list of ranges,
 * and PublicationDeletedException passes all three through to it unchanged.
 */
using System;
using System.Collections;
using GarraLix.Addin.GarraLixWebService;

namespace GarraLix.Addin.Exceptions
{
    public class InvalidPublicationRangeException : Exception
    {
        public InvalidPublicationRangeException(string message) : base(message) { } 
    }

    public class InvalidSubscriptionRangeException : Exception
    {
        public InvalidSubscriptionRangeException(string message) : base(message) { } 
    }

    /// <summary>
    /// Summary description for PublicationResultException.
    /// </summary>
    public class PublicationResultException : Exception
    {
        public readonly PublicationResultCode Result;
        /// <summary>
        /// Stores the caller's list reference as given, including null.
        /// </summary>
        public readonly ArrayList Ranges = null;
        public PublicationResultException(PublicationResultCode result, string message, ArrayList ranges)
            : base(message)
        {
            Result = result;
            Ranges = ranges;
        }
        /// <summary>
        /// Leaves Result at its type's default value, so callers reading Result get that default
        /// rather than a chosen code.
        /// </summary>
        public PublicationResultException(string message, ArrayList ranges)
            : base(message)
        {
            Ranges = ranges;
        }
    }

    public class PublicationDeletedException : PublicationResultException
    {
        public PublicationDeletedException(PublicationResultCode result, string message, ArrayList ranges)
            : base(result, message, ranges)
        {
        }
    }
}
