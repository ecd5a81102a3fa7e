using System;
using System.Reflection;
using System.IO;
using Vector.Mdf4LibDotNet;

namespace RENDANOR.MDF
{
    public class MDFLib : IDisposable
    {
        private VMdf4Lib mdf4Lib;
        private readonly string MDF4LIB_CUSTOMER_NAME = "<customer-name>";
        private readonly string MDF4LIB_SERIAL_NUMBER = "<serial-number>";
        private readonly string MDF4LIB_REG_KEY = "<registration-key>";
        private IFileManager fileManager;
        private LogSink _logSink = new LogSink();

        static MDFLib()
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ResolveMdfAssembly);
        }

        /// <summary>
        /// Used to workaround the "The Mdf4Lib assembly could not be located" error on Windows PCs with AMD/ATI graphics adapters.
        /// </summary>
        /// <param name="sender">AppDomain</param>
        /// <param name="args">AssemblyResolveEventArgs</param>
        /// <returns>loaded Mdf4Lib assembly</returns>
        /// <remarks>
        /// .NET data converter application that uses Vector's Mdf4Lib will fail on Windows PCs with AMD/ATI graphics adapters.
        /// The following message will appear when running under the debugger, "Could not load file or assembly 'Mdf4Lib'".
        /// In short, the application is using the incorrect Mdf4Lib binary. Mdf4Lib provides both 32 and 64 bit .NET 
        /// assemblies but depends on native code that is bundled with associated .NET assembly. A PE file is incorrectly
        /// using the the 32 bit dll by default, even for a 64 bit process.
        /// 
        /// Explanation
        /// The default behavior is the runtime will be resolve Mdf4Lib.netv20_anycpu.dll via the MC/COM standard rules.
        /// The incorrect default of the "AnyCPU" build PE flag. The application must be patched using editbin.exe to remove 
        /// the "AnyCPU" build PE flag so the CLR will use the correct Mdf4Lib.netv20_anycpu.dll assembly based on the process 
        /// bitness. Editing builds with Editbin prevent Windows from aligning portions of image with 4KB boundaries. Not all 
        /// deployments work with this change.
        /// 
        /// </remarks>
        internal static Assembly ResolveMdfAssembly(Object sender, ResolveEventArgs args)
        {
            Assembly mdf4LibAssembly = null;
            // Unhooks itself on the first call, so only the first failed assembly lookup in the
            // AppDomain gets this probe; later failures fall through to the default error.
            AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(ResolveMdfAssembly);
            var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // IntPtr.Size is 8 only in a 64-bit process, so this picks the native build that
            // matches the running process.
            var arch = String.Format(@"\{0}\", IntPtr.Size == 8 ? "x64" : "win32");
            // Runtime major version 4 or above picks the netv40 builds; anything older gets
            // netv20.
            var mdf4LibWin32Dll = Environment.Version.Major >= 4 ? "Mdf4Lib.netv40_x86.dll" : "Mdf4Lib.netv20_x86.dll";
            var mdf4Libx64Dll = Environment.Version.Major >= 4 ? "Mdf4Lib.netv40_x64.dll" : "Mdf4Lib.netv20_x64.dll";
            var fullPath = String.Format("{0}\\{1}", dir, (IntPtr.Size == 8) ? mdf4Libx64Dll : mdf4LibWin32Dll);
            // Lowercasing comes before the Replace calls because they match lowercase folder names
            // only. The returned path is lowercased too, which matters only on a case-sensitive
            // file system.
            fullPath = fullPath.ToLower();
            // Example: "c:\app\anycpu\mdf4lib.netv40_x64.dll" in a 64-bit process becomes
            // "c:\app\x64\mdf4lib.netv40_x64.dll".
            fullPath = fullPath.Replace("\\anycpu\\", arch);

            // for install directory
            try
            {
                mdf4LibAssembly = Assembly.LoadFile(fullPath);
            }
            catch (FileNotFoundException)
            { }

            // developer environment, unit testing, etc
            if (mdf4LibAssembly == null)
            {
                // Drops a debug or release folder level so a build-output path can reach the
                // assembly one level up.
                fullPath = fullPath.Replace("\\debug\\", "\\");
                fullPath = fullPath.Replace("\\release\\", "\\");
                try
                {
                    mdf4LibAssembly = Assembly.LoadFile(fullPath);
                }
                catch (FileNotFoundException)
                { }
            }

            // Null when both probes miss, which the runtime reports as a load failure. Only
            // FileNotFoundException is caught; other load errors propagate.
            return mdf4LibAssembly;
        }

        /// <summary>
        /// Safe to call repeatedly: a failed Init disposes the library and leaves it null, so a
        /// later call retries. Returns true only once a file manager exists.
        /// </summary>
        public bool OpenLib()
        {
            if (this.mdf4Lib == null)
            {
                this.mdf4Lib = new VMdf4Lib();
                var retCode = this.mdf4Lib.Init(this.MDF4LIB_CUSTOMER_NAME, this.MDF4LIB_SERIAL_NUMBER, this.MDF4LIB_REG_KEY, null, true, true);
                if (retCode != ErrorCode.SUCCESS)
                {
                    this.mdf4Lib.Dispose();
                    this.mdf4Lib = null;
                }
            }

            if (this.fileManager == null && this.mdf4Lib != null)
            {
                this.fileManager = this.mdf4Lib.GetFileManager();
                if (this.fileManager != null)
                {
                    // INFO is passed as the threshold for entries forwarded to the console sink.
                    this.fileManager.RegisterLogSink(this._logSink, LogSinkLevel.INFO);
                    this.fileManager.LogMessage(LogSinkLevel.CONSISTENCY, "Log initialized.");
                }
            }

            return (this.fileManager != null);
        }


        /// <summary>
        /// Requires a prior successful OpenLib; otherwise fileManager is null and this throws.
        /// </summary>
        public ErrorCode SortMdf(string filePath, string sortedFilePath)
        {
            return fileManager.SortFile(filePath, sortedFilePath);
        }

        #region IDisposable Members
        public void Dispose()
        {
            // The file manager is released before the library that created it.
            if (this.fileManager != null)
            {
                this.fileManager.Dispose();
                this.fileManager = null;
            }

            if (this.mdf4Lib != null)
            {
                this.mdf4Lib.Dispose();
                this.mdf4Lib = null;
            }
        }
        #endregion
    }

}
