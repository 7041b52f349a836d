namespace Lanbenia.Plugins.TfsPlugins.Common
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Wrapper exception class to wrap exception while accessing team foundation
    /// </summary>
    public class TeamFoundationException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the TeamFoundationException class.
        /// </summary>
        public TeamFoundationException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the TeamFoundationException class.
        /// </summary>
        /// <param name="message">exception message to display.</param>
        public TeamFoundationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the TeamFoundationException class.
        /// </summary>
        /// <param name="message">message to display</param>
        /// <param name="inner">inner exception</param>
        public TeamFoundationException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the TeamFoundationException class.
        /// </summary>
        /// <param name="info">Serialization Info</param>
        /// <param name="context">streaming context</param>
        protected TeamFoundationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
