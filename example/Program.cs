using System;

/// <summary>
/// The example host: builds the scenes in code, starts the boot scene and reads one command a line.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Host.Start();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (!Host.Command(line)) return;
        }
        Host.Command("quit");
    }
}
