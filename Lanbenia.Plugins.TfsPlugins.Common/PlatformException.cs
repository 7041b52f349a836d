namespace Lanbenia.Plugins.TfsPlugins.Common
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Wrapper Platform Exception class to wrap exception while accessing Devops
    /// </summary>
    public class PlatformException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the PlatformException class.
        /// </summary>
        public PlatformException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the PlatformException class.
        /// </summary>
        /// <param name="message">exception message to display.</param>
        public PlatformException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the PlatformException class.
        /// </summary>
        /// <param name="message">message to display</param>
        /// <param name="inner">inner exception</param>
        public PlatformException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the PlatformException class.
        /// </summary>
        /// <param name="info">Serialization Info</param>
        /// <param name="context">streaming context</param>
        protected PlatformException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
