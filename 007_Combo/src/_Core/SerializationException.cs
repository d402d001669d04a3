using System;

namespace _Core
{
    /// <summary>
    /// A JSON conversion that failed: Source is the input, Target the type or format it was meant
    /// to become.
    /// </summary>
    public class SerializationException : Exception
    {
        public string Target { get; private set; }

        public SerializationException(string message, string source, string target) : base(message)
        {
            Source = source;
            Target = target;
        }
    }
}
