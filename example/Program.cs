using System;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The start: does the host's part. Builds scene 0 and runs frames on commands read one a line
    /// from standard input; end of input quits.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Scenes.Register();
            Engine.LoadFirstScene();
            var host = new Host(Console.Out);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                host.Run(line);
            }
        }
    }
}
