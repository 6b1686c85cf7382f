/*
 * Exception type that passes only a message string to Exception.
 */
using System;

namespace FragLib
{
    public class MappingExistsException : Exception
    {
        public MappingExistsException(string message) : base(message) { }
    }
}
