// A plain stand-in for Vector's licensed MDF4 Lib (namespace Vector.Mdf4LibDotNet, assembly
// Mdf4Lib), written from the calls RENDANOR.MDF makes so that it builds and runs without it.
// It is not that library: Init refuses every licence, and SortFile copies the file unchanged;
// it reads no MDF4 records and reorders none.
using System;
using System.Collections.Generic;
using System.IO;

namespace Vector.Mdf4LibDotNet
{
    /// <summary>
    /// Result of the library's calls.
    /// </summary>
    public enum ErrorCode
    {
        SUCCESS,
        LICENSE_REFUSED,
        FILE_NOT_FOUND
    }

    /// <summary>
    /// Level of a log entry, lowest first.
    /// </summary>
    public enum LogSinkLevel
    {
        INFO,
        CONSISTENCY
    }

    /// <summary>
    /// Receives the log entries of a file manager.
    /// </summary>
    public interface ILogSink
    {
        string GetIdentifier();

        void OnLogEntry(LogSinkLevel level, string msg);
    }

    /// <summary>
    /// Works on MDF files and forwards log entries to the registered sinks.
    /// </summary>
    public interface IFileManager : IDisposable
    {
        ErrorCode SortFile(string filePath, string sortedFilePath);

        void RegisterLogSink(ILogSink sink, LogSinkLevel level);

        void LogMessage(LogSinkLevel level, string msg);
    }

    /// <summary>
    /// Entry point of the library.
    /// </summary>
    public class VMdf4Lib : IDisposable
    {
        /// <summary>
        /// The licence check: refuses every customer name, serial number and key, whatever the
        /// arguments hold.
        /// </summary>
        public ErrorCode Init(string customerName, string serialNumber, string registrationKey, object reserved, bool option1, bool option2)
        {
            return ErrorCode.LICENSE_REFUSED;
        }

        public IFileManager GetFileManager()
        {
            return new FileManager();
        }

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion
    }

    /// <summary>
    /// The stand-in's file manager: keeps each sink by its identifier with its threshold.
    /// </summary>
    class FileManager : IFileManager
    {
        private readonly Dictionary<string, KeyValuePair<ILogSink, LogSinkLevel>> sinks = new Dictionary<string, KeyValuePair<ILogSink, LogSinkLevel>>();

        #region IFileManager Members

        /// <summary>
        /// Writes the input's bytes unchanged to sortedFilePath.
        /// </summary>
        public ErrorCode SortFile(string filePath, string sortedFilePath)
        {
            if (!File.Exists(filePath))
            {
                return ErrorCode.FILE_NOT_FOUND;
            }

            File.Copy(filePath, sortedFilePath, true);
            return ErrorCode.SUCCESS;
        }

        public void RegisterLogSink(ILogSink sink, LogSinkLevel level)
        {
            this.sinks[sink.GetIdentifier()] = new KeyValuePair<ILogSink, LogSinkLevel>(sink, level);
        }

        /// <summary>
        /// Hands the entry to each sink whose threshold its level reaches.
        /// </summary>
        public void LogMessage(LogSinkLevel level, string msg)
        {
            foreach (var entry in this.sinks.Values)
            {
                if (level >= entry.Value)
                {
                    entry.Key.OnLogEntry(level, msg);
                }
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            this.sinks.Clear();
        }

        #endregion
    }
}
