// Stand-in for the Unity player: loads the scene, runs its frames in real time, prints each text change under an
// active object as its path and new text, and takes a person's input from standard input, one command a line.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        Directory.CreateDirectory("eeprom");
        PlayerLoop.onTextChanged += (text, value) =>
        {
            if (text.gameObject.activeInHierarchy)
                Console.WriteLine(Commands.PathOf(text.transform) + ": " + value);
        };
        TunerScene.Load();

        ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                lines.Enqueue(line);
        });
        reader.IsBackground = true;
        reader.Start();

        PlayerLoop.Run(60, () =>
        {
            string line;
            if (lines.TryDequeue(out line))     //one a frame, as a person types them
            {
                try
                {
                    Console.Write(Commands.Run(line));
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);     //as Unity's event system logs what an input's handler throws, and goes on
                }
            }
            return true;
        });
        return 0;
    }
}
