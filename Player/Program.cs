using System;

/// <summary>
/// Loads scene 0 and reads commands, one a line, until the input ends, `quit`, or the game quits.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Commands.Start();
        string line;
        while (!Commands.stopped && (line = Console.ReadLine()) != null)
        {
            Commands.Run(line);
        }
    }
}
