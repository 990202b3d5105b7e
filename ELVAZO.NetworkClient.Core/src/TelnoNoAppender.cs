/*
 * Writes log output to a uniquely named file per process and deletes that file on close unless a
 * DEBUG or ERROR event was written to it. Append records which of those two levels occurred.
 * CloseWriter reads those flags after the base class has closed the file.
 */
using log4net.Appender;
using log4net.Core;
using System.IO;
using System;
using log4net;
using System.Security.Permissions;
using log4net.Repository.Hierarchy;
using System.Diagnostics;

namespace ELVAZO.NetworkClient
{
    public class TelnoNoAppender : FileAppender
    {
        private bool hasDebugBeenLogged, hasErrorBeenLogged;

        public TelnoNoAppender()
        {
            this.hasDebugBeenLogged = false;
            this.hasErrorBeenLogged = false;
        }

        override public string File
        {
            get
            {
                return base.File;
            }

            [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
            set
            {
                // The configured File value is treated as a directory. The file name combines the
                // current time and the process id, for example
                // TelnoNo_<filetime>_<pid>_DEBUG.log when the root logger's effective level is
                // DEBUG or lower.
                string filename = string.Format("TelnoNo_{0}_{1}", DateTime.Now.ToFileTime(), Process.GetCurrentProcess().Id);
                if (((Hierarchy)LogManager.GetRepository()).Root.EffectiveLevel.Value <= Level.Debug.Value)
                {
                    filename += "_DEBUG";
                }

                base.File = Path.Combine(value, filename + ".log");
            }
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            if (loggingEvent != null)
            {
                // Levels are matched by name, so KEY, NETWORK and CLIENT events on their own never
                // keep the file.
                if (loggingEvent.Level.Name == "DEBUG")
                {
                    this.hasDebugBeenLogged = true;
                }

                if (loggingEvent.Level.Name == "ERROR")
                {
                    this.hasErrorBeenLogged = true;
                }

                base.Append(loggingEvent);
            }
        }

        protected override void CloseWriter()
        {
            base.CloseWriter();

            // Failures to delete are swallowed, so closing the appender never throws from here.
            if (!this.hasDebugBeenLogged && !this.hasErrorBeenLogged)
            {
                if (System.IO.File.Exists(this.File))
                {
                    try
                    {
                        System.IO.File.Delete(this.File);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}
