using System;
using RENDANOR.MDF;
using Vector.Mdf4LibDotNet;

namespace RENDANOR.MDF.Example
{
    /// <summary>
    /// Sorts the MDF file args[0] into args[1].
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            using (var mdfLib = new MDFLib())
            {
                if (!mdfLib.OpenLib())
                {
                    Console.Error.WriteLine("The MDF4 library could not be opened (licence refused).");
                    return 1;
                }

                var result = mdfLib.SortMdf(args[0], args[1]);
                Console.WriteLine(result);
                return result == ErrorCode.SUCCESS ? 0 : 1;
            }
        }
    }
}
