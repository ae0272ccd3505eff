// Starts the game as a phone would: settings from the command line, then commands from standard input.
using System;
using System.Globalization;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string data = "data";
            int version = 49, width = 1080, height = 1920;
            float dpi = 420;
            int? seed = null;
            // Options are read as name–value pairs. A last option with no value after it is
            // ignored.
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string value = args[i + 1];
                switch (args[i])
                {
                    case "--data": data = value; break;
                    case "--version-code": version = int.Parse(value); break;
                    case "--width": width = int.Parse(value); break;
                    case "--height": height = int.Parse(value); break;
                    case "--dpi": dpi = float.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--seed": seed = int.Parse(value); break;
                    // An unknown option stops the program before any Host is built.
                    default: Console.Error.WriteLine("unknown option " + args[i]); return;
                }
            }
            var host = new Host(data, version, width, height, dpi, seed);
            // The starting screen is printed before any input is read.
            Console.Write(host.Run("show"));
            string line;
            // The loop ends at end of input or on a "quit" line. That line is not passed to Run.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                Console.Write(host.Run(line));
        }
    }
}
