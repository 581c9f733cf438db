// Examples of the net48 libraries that no program here starts: one verb per library, run with mono.
using System;

namespace Examples
{
    internal static partial class Program
    {
        private static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                default:
                    Console.Error.WriteLine("usage: mono Examples.Net48.exe <verb> ...");
                    return 1;
            }
        }
    }
}
