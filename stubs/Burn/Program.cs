// Burn stand-in's command line: Burn.exe <application folder> <registration file> <bundle version>
// [bundle switches and application arguments]. Prints and returns the application's exit code.
using System;
using System.Linq;

namespace Burn
{
    static class Program
    {
        static int Main(string[] args)
        {
            var engine = new BurnEngine(args[0], args[1], Version.Parse(args[2]));
            var exitCode = engine.Run(args.Skip(3).ToArray());
            foreach (var planned in engine.PlannedActions)
            {
                Console.WriteLine("{0}: {1}", planned.Key, planned.Value);
            }
            Console.WriteLine("Exit code: {0}", exitCode);
            return exitCode;
        }
    }
}
