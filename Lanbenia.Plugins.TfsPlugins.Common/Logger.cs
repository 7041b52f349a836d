namespace Lanbenia.Plugins.TfsPlugins.Common
{
    using System;
    using global::Common.Logging;

    /// <summary>
    /// Implemented logging format styles
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Field to hold common logger
        /// </summary>
        private readonly ILog log;

        /// <summary>
        /// Initializes a new instance of the Logger class
        /// </summary>
        /// <param name="type">type of the class</param>
        public Logger(Type type)
        {
            // The logger is looked up by the given type, so every entry is tagged with that
            // class's name, and the instance keeps the same logger for its whole life.
            this.log = LogManager.GetLogger(type);
        }

        /// <summary>
        /// Log to Debug
        /// </summary>
        /// <param name="message">message to show in the log</param>
        public void Debug(string message)
        {
            // The message is passed through unchanged; whether it is written depends on the level
            // enabled for this logger in the Common.Logging configuration.
            this.log.Debug(message);
        }

        /// <summary>
        /// Log to Warning
        /// </summary>
        /// <param name="message">message to show in the log</param>
        public void Warn(string message)
        {
            this.log.Warn(message);
        }

        /// <summary>
        /// Log to Error
        /// </summary>
        /// <param name="message">message to show in the log</param>
        public void Error(string message)
        {
            // Only text is forwarded, so any exception details must be put into the message by the
            // caller.
            this.log.Error(message);
        }

        /// <summary>
        /// Log to Fatal
        /// </summary>
        /// <param name="message">message to show in the log</param>
        public void Fatal(string message)
        {
            this.log.Fatal(message);
        }

        /// <summary>
        /// Log to Info
        /// </summary>
        /// <param name="message">message to show in the log</param>
        public void Info(string message)
        {
            this.log.Info(message);
        }
    }
}
