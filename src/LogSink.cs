/*
 * Receives log messages from the Mdf4Lib file manager and writes each one to the console, prefixed
 * with its level in angle brackets.
 */
using System;
using Vector.Mdf4LibDotNet;

namespace RENDANOR.MDF
{
    class LogSink : ILogSink, IDisposable
    {
        #region ILogSink Members

        public string GetIdentifier()
        {
            return "ConsoleLogger";
        }

        public void OnLogEntry(LogSinkLevel level, string msg)
        {
            // An INFO entry "Log initialized." prints as "<INFO> Log initialized.".
            Console.WriteLine("<{0}> {1}", level, msg);
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion
    }
}
