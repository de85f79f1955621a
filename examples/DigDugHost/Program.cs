using System.IO;
using UnityEngine;

namespace DigDugHost
{
    /// <summary>
    /// The start: does the host's part. Starts the game stand-in's world, loads the plug-in
    /// through the Chainloader as BepInEx does, then runs one command a line from standard input.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            HostCommands.Start(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config"));
            System.Console.WriteLine("DigDug host ready: hold a pickaxe, 'key Mouse1' opens the panel. 'help' lists the commands.");

            string line;
            while ((line = System.Console.ReadLine()) != null && line.Trim() != "quit")
            {
                System.Console.Write(HostCommands.Run(line));
            }

            // Destroys every object, so the plug-in's OnDestroy runs.
            EngineLoop.Reset();
        }
    }
}
