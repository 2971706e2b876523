using System;
using System.IO;

namespace CityMerge.Host {
    /// <summary>
    /// dotnet run --project host [saveFolder] [commandFile]: boots the game with its save in saveFolder (default ./save),
    /// then plays the commands from the file, or from standard input, one a line, printing the screen after each.
    /// </summary>
    public static class Program {
        public static int Main(string[] args) {
            string save = args.Length > 0 ? args[0] : Path.Combine(Directory.GetCurrentDirectory(), "save");
            TextReader input = args.Length > 1 ? new StreamReader(args[1]) : Console.In;
            GameHost host = new GameHost();
            host.Boot(save);
            Console.Write(host.Screen());
            string line;
            while (!host.Stopped && (line = input.ReadLine()) != null) {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                try {
                    Console.Write(host.Run(line));
                } catch (Exception e) when (e is ArgumentException || e is FormatException) {
                    Console.WriteLine("bad command: " + e.Message);
                }
            }
            host.Quit();
            return 0;
        }
    }
}
