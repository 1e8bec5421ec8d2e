// The start: builds the game's scene, shows the start state, then runs one typed command a line.
using System;
using System.Text;
using UnityEngine;

public static class Program
{
    // An optional number seeds the engine's Random. GlobalParameters.GetRandomNumberNoRepeat makes its own
    // unseeded System.Random, so the parts ControlActor.AddFullBodyMuscle picks still vary from run to run.
    public static void Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        if (args.Length > 0 && int.TryParse(args[0], out int seed))
        {
            UnityEngine.Random.InitState(seed);
        }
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
