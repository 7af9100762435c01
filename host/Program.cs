using System;

/// <summary>
/// Plays the game on the console: one command a line from standard input (see Host.Run), PlayerPrefs
/// kept in playerprefs.txt in the working directory.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Host host = new Host(Console.WriteLine);
        host.Start("playerprefs.txt", Environment.TickCount);
        string line;
        while (!host.Quit && (line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            host.Run(line);
        }
    }
}
