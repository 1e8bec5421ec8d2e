// The start: builds the game's scene, shows the start state, then runs one typed command a line.
using System;
using System.Text;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Console.OutputEncoding = Encoding.UTF8;
        GameScene.Build();
        var session = new Session(Console.Out);
        session.Start();
        string line;
        while (!session.Ended && (line = Console.ReadLine()) != null)
        {
            session.Execute(line);
        }
    }
}
