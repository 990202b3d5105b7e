/*
 * Drives a Microsoft Access instance through late-bound COM. The constructor creates it from the
 * Access.Application ProgID, and each public method calls a member by name, either on that object
 * or on its DoCmd property. The one _app field is shared by all calls, so a database has to be
 * created or opened before RunSQL, and CloseCurrentDatabase ends that session. Dispose releases
 * the COM object and sets the field to null.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ELVAZO.NetworkClient.FileMaker {

	/// <summary>
	/// Wrapper for Access application class
	/// </summary>
	public class AccessApplication :IDisposable
	{

		/// <summary>
		/// These values are passed unchanged as the file-format argument of NewCurrentDatabase and
		/// OpenCurrentDatabase.
		/// </summary>
		public enum AcNewDatabaseFormat
		{
			acNewDatabaseFormatUserDefault = 0,
			acNewDatabaseFormatAccess2000 = 9,
			acNewDatabaseFormatAccess2002 = 10,
			acNewDatabaseFormatAccess2007 = 12
		}
		public enum AcQuitOption
		{
			acQuitPrompt = 0,
			acQuitSaveAll = 1,
			acQuitSaveNone = 2,
		}

        /// <summary>
        /// Late-bound Access object; null after Dispose.
        /// </summary>
        private object _app = null;
		public AccessApplication()
		{
			try
			{
				// The true argument makes the lookup throw when the ProgID is not registered, so a
				// missing installation lands in the catch below.
				Type acType = Type.GetTypeFromProgID("Access.Application", true);
				this._app = Activator.CreateInstance(acType, true);
			}
            catch(Exception) 
            {
                // Any failure, from lookup or creation, is replaced by a NotSupportedException
                // saying Access is not installed; the original exception is not kept.
                throw new NotSupportedException(@"Auf dieser Arbeitsstation ist Microsoft Access nicht installiert und es kann keine Ausgabe im ACCDB Format erstellt werden.");
			}
		}

        public void NewCurrentDatabase(string filepath, AcNewDatabaseFormat FileFormat = AcNewDatabaseFormat.acNewDatabaseFormatUserDefault) 
		{
			// Type.Missing leaves the third COM parameter at its default.
			object[] oArgs = { filepath, FileFormat, Type.Missing };
			InvokeMember(_app, "NewCurrentDatabase", oArgs);
		}

		public void OpenCurrentDatabase(string filepath, AcNewDatabaseFormat FileFormat = AcNewDatabaseFormat.acNewDatabaseFormatUserDefault) 
		{
			object[] oArgs = { filepath, FileFormat, Type.Missing };
			InvokeMember(_app, "OpenCurrentDatabase", oArgs);
		}

        public void RunSQL(string sql) 
		{
			// DoCmd is read again on every call, and RunSQL is invoked on it with the statement as
			// its only argument.
			object oDoCmd = InvokeGetProperty(_app, "DoCmd");
			InvokeMember(oDoCmd, "RunSQL", new object[] { sql });
		}
        public void RunTables(string sql)
        {
            object oDoCmd = InvokeGetProperty(_app, "DoCmd");
            InvokeMember(oDoCmd, "RunSQL", new object[] {sql });
        }
        public void CloseCurrentDatabase()
        {
            InvokeMember(_app, "CloseCurrentDatabase");
        }

		/// <summary>
		/// Invokes a method by name on a COM or .NET object; params lets callers pass no arguments,
		/// as CloseCurrentDatabase does.
		/// </summary>
		private object InvokeMember(object obj, string member, params object[] args)
		{
			return obj.GetType().InvokeMember(member,
						BindingFlags.DeclaredOnly |
						BindingFlags.Public | BindingFlags.NonPublic |
						BindingFlags.Instance | BindingFlags.InvokeMethod,
						Type.DefaultBinder, obj, args);
		}
        /// <summary>
        /// Reads a property or field by name without arguments and returns the raw object.
        /// </summary>
        private object InvokeGetProperty(object obj, string member)
        {
            return obj.GetType().InvokeMember(member,
                        BindingFlags.DeclaredOnly |
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.GetProperty |
                        BindingFlags.Instance,
                        Type.DefaultBinder, obj, null);
        }

        public void Dispose()
		{
			// Dispose of the Component and also tell the GC not to bother Finalizing it
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Only the disposing path does work, and the null check lets Dispose run more than once.
		/// </summary>
		public void Dispose(bool disposing)
		{
			// Release the used resource if the user is Disposing us
			if (disposing)
			{
                if(_app != null)
                {
                    Marshal.ReleaseComObject(_app);
                    _app = null;
                }
			}
		}
    }
}
