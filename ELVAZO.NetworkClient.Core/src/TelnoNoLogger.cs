/*
 * Wraps a log4net logger with three extra levels, KEY, NETWORK and CLIENT, and exposes them
 * through ITelnoNoLog alongside plain debug and error logging. GetLogger is the only way to
 * obtain a configured instance. It resets the shared repository's level map, registers the custom
 * levels, and stores both the Level objects and the log4net logger in the new instance. The
 * custom-level methods check whether their level is enabled before building a message, then log
 * with this class as the stack boundary. DeleteLogFiles uses the repository's TelnoNoAppender
 * to find the log folder.
 */
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Globalization;

namespace ELVAZO.NetworkClient
{
    public class TelnoNoLogger : ITelnoNoLog
    {
        /// <summary>
        /// Set only by GetLogger, and every method dereferences it. On an instance created any
        /// other way, this field and the level fields below stay null.
        /// </summary>
        private ILog logger = null;
        private Level networkLevel = null;
        private Level clientLevel = null;
        private Level keyLevel = null;


        /// <summary>
        /// Gets a new TelnoNoLogger instance and automatically
        /// adds levels CLIENT and NETWORK to log4net, so that NETWORK-logging only
        /// shows client<->server network I/O and CLIENT-logging only logs
        /// application-generated background information
        /// </summary>
        /// <param name="type">Log instance type, so the info message will contain a clean type signature</param>
        /// <returns>A TelnoNoLogger, containing methods to log information into the logger</returns>
        public static ITelnoNoLog GetLogger(Type type)
        {
            // Instantiate new logger
            TelnoNoLogger newLogger = new TelnoNoLogger();

            // Clear and re-add loglevels
            ILoggerRepository repo = LogManager.GetRepository();
            // The level map belongs to the whole repository and is rebuilt on every GetLogger
            // call. Afterwards only ERROR, DEBUG, KEY, NETWORK and CLIENT remain registered by
            // name.
            repo.LevelMap.Clear();

            repo.LevelMap.Add(Level.Error);
            repo.LevelMap.Add(Level.Debug);

            // Instantiate and add custom logging levels
            newLogger.keyLevel = new Level(49999, "KEY");
            repo.LevelMap.Add(newLogger.keyLevel);

            newLogger.networkLevel = new Level(50000, "NETWORK");
            repo.LevelMap.Add(newLogger.networkLevel);

            newLogger.clientLevel = new Level(50001, "CLIENT");
            repo.LevelMap.Add(newLogger.clientLevel);

            // Save a log4net logger
            newLogger.logger = LogManager.GetLogger(type);


            return newLogger;
        }


        /// <summary>
        /// Logs a debug message
        /// </summary>
        /// <param name="message">Message to log</param>
        public void Debug(object message)
        {
            this.logger.Debug(message);
        }

        /// <summary>
        /// Logs a debug message with a format string and optional replacement parameters
        /// </summary>
        /// <param name="format">Format string, as for string.Format</param>
        /// <param name="args">Params array containing substitution values</param>
        public void DebugFormat(string format, params object[] args)
        {
            // With no arguments the format string is logged as it is, so a message containing
            // literal braces does not make string.Format throw.
            if (args.Length > 0)
            {
                this.logger.Debug(string.Format(CultureInfo.CurrentCulture, format, args));
            }
            else
            {
                this.logger.Debug(format);
            }
        }

        /// <summary>
        /// Logs a debug message as well as an exception
        /// </summary>
        public void DebugException(Exception ex, object message)
        {
            this.logger.Debug(message, ex);
        }

        /// <summary>
        /// Logs a debug message as well as an exception. The message has a format string.
        /// </summary>
        /// <param name="format">Format string, as for string.Format</param>
        /// <param name="args">Params array containing substitution values</param>
        public void DebugFormatException(Exception ex, string format, params object[] args)
        {
            if (args.Length > 0)
            {
                this.logger.Debug(string.Format(CultureInfo.CurrentCulture, format, args), ex);
            }
            else
            {
                this.logger.Debug(format, ex);
            }
        }

        /// <summary>
        /// Logs an event as network traffic to log file and (based on preferences) as a debug console message.
        /// The message is prefixed with "R: " or "S: " indicating received or sent
        /// messages
        /// </summary>
        /// <param name="receive">True if message has been received from a server, false if message has been generated locally</param>
        /// <param name="message">Message to log</param>
        public void Network(bool receive, string message)
        {
            // Log message
            if (this.logger.Logger.IsEnabledFor(this.networkLevel))
            {
                // The enabled check avoids building the prefixed string when NETWORK is off.
                // Passing this class's type as the stack boundary lets log4net's location
                // information point to the caller of Network rather than to this wrapper.
                this.logger.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, this.networkLevel, (receive ? "R: " : "S: ") + message, null);
            }
        }

        /// <summary>
        /// Logs an event as client traffic to log file and (based on preferences) as a debug console message
        /// </summary>
        /// <param name="message">Message to log</param>
        public void Client(object message)
        {
            // Log message
            if (this.logger.Logger.IsEnabledFor(this.clientLevel))
            {
                // Uses the same enabled check and stack boundary as Network, but adds no direction
                // prefix.
                this.logger.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, this.clientLevel, message, null);
            }
        }

        /// <summary>
        /// Logs an event as client traffic to log file and (based on preferences) as a debug console message
        /// </summary>
        /// <param name="format">Format string, as for string.Format</param>
        /// <param name="args">Params array containing substitution values</param>
        public void ClientFormat(string format, params object[] args)
        {
            if (this.logger.Logger.IsEnabledFor(this.clientLevel))
            {
                // Formatting happens only after the CLIENT check passes, and is skipped entirely
                // when there are no arguments, as in DebugFormat.
                if (args.Length > 0)
                {
                    this.logger.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, this.clientLevel, string.Format(CultureInfo.CurrentCulture, format, args), null);
                }
                else
                {
                    this.logger.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, this.clientLevel, format, null);
                }
            }
        }

        /// <summary>
        /// Logs an event as keystroke to the logfile
        /// </summary>
        /// <param name="message">Message to log</param>
        public void Key(object message)
        {
            // Log message
            if (this.logger.Logger.IsEnabledFor(this.keyLevel))
            {
                this.logger.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, this.keyLevel, message, null);
            }
        }

        /// <summary>
        /// Logs an event as keystroke to the logfile
        /// </summary>
        /// <param name="format">Format string, as for string.Format</param>
        /// <param name="args">Params array containing substitution values</param>
        public void Key(string format, params object[] args)
        {
            // For any string argument, overload resolution picks this method over Key(object), so
            // a plain string with braces and no arguments is still logged literally.
            if (this.logger.Logger.IsEnabledFor(this.keyLevel))
            {
                if (args.Length > 0)
                {
                    this.logger.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, this.keyLevel, string.Format(CultureInfo.CurrentCulture, format, args), null);
                }
                else
                {
                    this.logger.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, this.keyLevel, format, null);
                }
            }
        }

        /// <summary>
        /// Logs an event as error  message
        /// </summary>
        /// <param name="message">Message to log</param>
        /// <param name="exception">Exception to log</param>
        public void Error(object message, Exception exception)
        {
            // Passes straight to log4net at ERROR. An ERROR event is also what makes
            // TelnoNoAppender keep its file.
            this.logger.Error(message, exception);
        }

        /// <summary>
        /// Deletes all previously logged logfiles.
        /// </summary>
        public void DeleteLogFiles()
        {
            // Get link to file appender
            TelnoNoAppender appender = this.logger.Logger.Repository.GetAppenders().FirstOrDefault(x => x.GetType() == typeof(TelnoNoAppender)) as TelnoNoAppender;

            // Only an appender whose type is exactly TelnoNoAppender is found; a subclass is
            // not. With none configured, the method does nothing.
            if (appender != null)
            {
                // Delete all older log files
                if (Directory.Exists(Path.GetDirectoryName(appender.File)))
                {
                    // Every file in the current log's folder is removed, whatever its name or
                    // extension, except the file the appender is writing now.
                    var previousLogfiles = Directory.EnumerateFiles(Path.GetDirectoryName(appender.File)).Where(x => x != appender.File);

                    foreach (string filename in previousLogfiles)
                    {
                        try
                        {
                            File.Delete(filename);
                            this.logger.Debug("Deleted log file " + filename);
                        }
                        catch (Exception ex)
                        {
                            // A file still held open elsewhere is skipped and the failure is
                            // logged at DEBUG, so one locked file does not stop the rest.
                            this.logger.Debug("Unable to delete log file " + filename + ". Log file may be locked by another ElvazoSession.", ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives access to the underlying log4net logger. It is not part of ITelnoNoLog, so
        /// callers holding the interface must cast to reach it.
        /// </summary>
        public ILogger Logger
        {
            get
            {
                return this.logger.Logger;
            }
        }
    }
}
