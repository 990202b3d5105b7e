/*
 * Defines the logging contract the client code uses, implemented by TelnoNoLogger. It covers
 * debug and error output, plus dedicated KEY, NETWORK and CLIENT entries for keystrokes, server
 * traffic and background events. Instances come from TelnoNoLogger.GetLogger, which registers
 * the custom levels before the logger is used.
 */
using System;

namespace ELVAZO.NetworkClient
{
    /// <summary>
    /// When no arguments are passed, the format methods log the format string literally. The KEY,
    /// NETWORK and CLIENT methods write only when their level is enabled, so callers need no level
    /// checks of their own. Network prefixes each message with "R: " for received or "S: " for
    /// sent. DeleteLogFiles clears the whole folder of the current log file except that file, and
    /// the underlying log4net logger is not exposed here.
    /// </summary>
    public interface ITelnoNoLog
    {
        /// <summary>
        /// Logs a debug message
        /// </summary>
        /// <param name="message">Message to log</param>
        void Debug(object message);

        /// <summary>
        /// Logs a debug message with a format string and optional replacement parameters
        /// </summary>
        /// <param name="format">Format string, as for string.Format</param>
        /// <param name="args">Params array containing substitution values</param>
        void DebugFormat(string format, params object[] args);

        /// <summary>
        /// Logs a debug message as well as an exception
        /// </summary>
        void DebugException(Exception ex, object message);

        /// <summary>
        /// Logs a debug message as well as an exception. The message has a format string.
        /// </summary>
        /// <param name="format">Format string, as for string.Format</param>
        /// <param name="args">Params array containing substitution values</param>
        void DebugFormatException(Exception ex, string format, params object[] args);

        /// <summary>
        /// Logs an event as network traffic to log file and (based on preferences) as a debug console message.
        /// The message is prefixed with "R: " or "S: " indicating received or sent
        /// messages
        /// </summary>
        /// <param name="receive">True if message has been received from a server, false if message has been generated locally</param>
        /// <param name="message">Message to log</param>
        void Network(bool receive, string message);

        /// <summary>
        /// Logs an event as client traffic to log file and (based on preferences) as a debug console message
        /// </summary>
        /// <param name="message">Message to log</param>
        void Client(object message);

        /// <summary>
        /// Logs an event as client traffic to log file and (based on preferences) as a debug console message
        /// </summary>
        /// <param name="format">Format string, as for string.Format</param>
        /// <param name="args">Params array containing substitution values</param>
        void ClientFormat(string format, params object[] args);

        /// <summary>
        /// Logs an event as keystroke to the logfile
        /// </summary>
        /// <param name="message">Message to log</param>
        void Key(object message);

        /// <summary>
        /// Logs an event as keystroke to the logfile
        /// </summary>
        /// <param name="format">Format string, as for string.Format</param>
        /// <param name="args">Params array containing substitution values</param>
        void Key(string format, params object[] args);

        /// <summary>
        /// Logs an event as error  message
        /// </summary>
        /// <param name="message">Message to log</param>
        /// <param name="exception">Exception to log</param>
        void Error(object message, Exception exception);

        /// <summary>
        /// Deletes all previously logged logfiles.
        /// </summary>
        void DeleteLogFiles();
    }
}
