// Starts the game: builds the scene (the level editor with --constructor) and reads commands
// from standard input, printing the screen after each.
using System;
using System.Linq;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Scene.Build(args.Contains("--constructor"));
            Console.WriteLine(Scene.Screen());
            string line;
            while (null != (line = Console.ReadLine()))
            {
                if (0 == line.Trim().Length) continue;
                Console.WriteLine("> " + line);
                if (!Scene.Run(line)) break;
                Console.WriteLine(Scene.Screen());
            }
        }
    }
}
