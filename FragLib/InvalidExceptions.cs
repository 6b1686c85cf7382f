namespace FragLib
{
    using System;

    /// <summary>
    /// Some functions are designed to throw also a plethora of other exceptions, but we want some behavior for expected exceptions
    /// </summary>
    public class InvalidAminoAcidException : Exception
    {
        public InvalidAminoAcidException(string message) : base(message) {}

        /// <summary>
        /// Keeps the underlying failure as InnerException, so callers catching this type can still
        /// inspect the original cause.
        /// </summary>
        public InvalidAminoAcidException(string message, Exception exception) : base(message, exception) {}
    }

    /// <summary>
    /// Same comments as above
    /// </summary>
    public class InvalidCmidParseException : Exception
    {
        /// <summary>
        /// The message-only form leaves InnerException null.
        /// </summary>
        public InvalidCmidParseException(string message) : base(message) { }

        public InvalidCmidParseException(string message, Exception exception) : base(message, exception) { }
    }
}
