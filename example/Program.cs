// The example program: the host's part. Loads the Spartan plug-in, shows its character select screen, starts a
// run with the Spartan at the origin and reads commands from standard input or from the file given as argument.
using System;
using System.IO;
using RoR2;

namespace SpartanExample
{
    public static partial class Program
    {
        public static int Main(string[] args)
        {
            Host host = Host.Start();
            Console.Out.Write(host.CharacterSelectText());
            host.StartRun(DifficultyIndex.Normal);
            Console.Out.WriteLine("Run started on " + Host.DifficultyName(DifficultyIndex.Normal) + " with " + host.Player.name + " at the origin.");
            using (TextReader reader = args.Length > 0 ? new StreamReader(args[0]) : Console.In)
            {
                host.RunScript(reader);
            }
            return 0;
        }
    }
}
