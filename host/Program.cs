// The start: creates the first scene, registers the scenes the code loads, runs frames and reads typed
// lines as a player's taps (a method path, `path = value`, `show`, `quit`).
using System;
using System.IO;

namespace HandTalk.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            UnityEngine.Application.persistentDataPath = Path.GetFullPath(args.Length > 0 ? args[0] : "data");
            var player = new Player();
            player.Boot();
            string line;
            while (!UnityEngine.Engine.HasQuit && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (line == "quit")
                    break;
                Console.WriteLine(player.Do(line));
            }
            return 0;
        }
    }
}
