using System;
using System.IO;
using System.Reflection;
using Vector.Mdf4LibDotNet;
using Xunit;

namespace RENDANOR.MDF.Tests
{
    /// <summary>
    /// Runs MDFLib as a caller does. No key passes the licence check, so the tests behind it
    /// begin by handing MDFLib an uninitialised library through its private field.
    /// </summary>
    public class MDFLibTests
    {
        [Fact]
        public void LicenceCheckStaysInForce()
        {
            var mdfLib = new MDFLib();
            Assert.False(mdfLib.OpenLib());
            Assert.False(mdfLib.OpenLib());
            Assert.Throws<NullReferenceException>(() => mdfLib.SortMdf("in.mf4", "out.mf4"));
            mdfLib.Dispose();
        }

        [Fact]
        public void BehindTheLicenceCheckOpensSortsAndDisposes()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            var input = Path.Combine(dir, "in.mf4");
            var sorted = Path.Combine(dir, "sorted.mf4");
            File.WriteAllBytes(input, new byte[] { 0x4D, 0x44, 0x46, 0x20, 1, 2, 3 });
            var mdfLib = new MDFLib();
            typeof(MDFLib).GetField("mdf4Lib", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(mdfLib, new VMdf4Lib());
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Assert.True(mdfLib.OpenLib());
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("<CONSISTENCY> Log initialized.", output.ToString());
            Assert.Equal(ErrorCode.SUCCESS, mdfLib.SortMdf(input, sorted));
            Assert.Equal(File.ReadAllBytes(input), File.ReadAllBytes(sorted));
            Assert.NotEqual(ErrorCode.SUCCESS, mdfLib.SortMdf(Path.Combine(dir, "missing.mf4"), sorted));
            mdfLib.Dispose();
            Assert.False(mdfLib.OpenLib());
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ResolveMdfAssemblyReturnsNullWhenNoBuildLiesThere()
        {
            var resolve = typeof(MDFLib).GetMethod("ResolveMdfAssembly", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Null(resolve.Invoke(null, new object[] { AppDomain.CurrentDomain, new ResolveEventArgs("Mdf4Lib") }));
        }
    }
}
