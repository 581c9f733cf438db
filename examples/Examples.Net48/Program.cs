// Examples of the net48 libraries that no program here starts: one verb per library, run with mono.
using System;

namespace Examples
{
    internal static partial class Program
    {
        /// <summary>
        /// The first argument names the verb, and each case's guard fixes the total argument count,
        /// verb included. For example, "uld a.ldt a.uld" needs exactly three. An unknown verb, a
        /// wrong count or no arguments at all print the usage text and return 1; otherwise the
        /// verb's own return value becomes the exit code.
        /// </summary>
        private static int Main(string[] args)
        {
            // With no arguments, the empty string matches no verb and reaches default.
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "m3d" when args.Length == 2:
                    return M3d(args[1]);
                case "uld" when args.Length == 3:
                    return Uld(args[1], args[2]);
                case "structure" when args.Length == 2:
                    return Structure(args[1]);
                case "datasheet" when args.Length == 3:
                    return Datasheet(args[1], args[2]);
                case "structure-update" when args.Length == 3:
                    return StructureUpdate(args[1], args[2]);
                case "send" when args.Length == 2:
                    return Send(args[1]);
                case "photometry-export" when args.Length == 3:
                    return PhotometryExport(args[1], args[2]);
                default:
                    Console.Error.WriteLine("usage: mono Examples.Net48.exe <verb> ...");
                    Console.Error.WriteLine("       mono Examples.Net48.exe m3d <file.m3d>");
                    Console.Error.WriteLine("       mono Examples.Net48.exe uld <file.ldt|file.ies> <file.uld>");
                    Console.Error.WriteLine("       mono Examples.Net48.exe structure <new catalogue file, e.g. Catalogue.dxb>");
                    Console.Error.WriteLine("       mono Examples.Net48.exe datasheet <new catalogue file, e.g. Catalogue.dxb> <out.pdf>");
                    Console.Error.WriteLine("       mono Examples.Net48.exe structure-update <catalogue file> <LumSearch xml>");
                    Console.Error.WriteLine("       mono Examples.Net48.exe send <new catalogue file, e.g. Catalogue.dxb>");
                    Console.Error.WriteLine("       mono Examples.Net48.exe photometry-export <catalogue.dxb> <folder>");
                    return 1;
            }
        }
    }
}
