using System;

namespace VietnamHost
{
    /// <summary>
    /// Starts the game: registers the scenes, loads the splash (or the scene named on the command line), then reads one command a line from
    /// standard input and runs frames after each until the game is idle.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Driver.Start(args.Length > 0 ? args[0] : Scenes.Splash);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!Driver.Execute(line))
                    break;
            }
            return 0;
        }
    }
}
