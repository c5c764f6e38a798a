// The program users start: does the engine's part — builds the scene, runs the frame loop — and
// reads console lines (see ConsoleCommands) from standard input.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        Console.OutputEncoding = Console.InputEncoding = new UTF8Encoding(false);
        string server = "http://127.0.0.1:8080", socket = "ws://127.0.0.1:8081/";
        for (int i = 0; i < args.Length; i++)
        {
            string value = i + 1 < args.Length ? args[i + 1] : null;
            switch (args[i])
            {
                case "--server": server = value; break;
                case "--socket": socket = value; break;
                case "--prefs": PlayerPrefs.FilePath = value; break;
                case "--resources": Resources.Folder = value; break;
                default:
                    Console.Error.WriteLine("usage: MessengerPlayer [--server <url>] [--socket <url>] [--prefs <file>] [--resources <dir>]");
                    return 2;
            }
            i++;
        }
        Scene.Build(server, socket);

        // Lines reach the main thread through Player.Post and run between frames, one a frame (so a
        // key or right click is seen before the next line); `wait` runs frames itself.
        var lines = new Queue<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string l = line;
                Player.Post(() => lines.Enqueue(l));
            }
        }) { IsBackground = true }.Start();
        while (true)
        {
            Player.Frame();
            if (lines.Count > 0)
            {
                string output = ConsoleCommands.Run(lines.Dequeue());
                if (output.Length > 0) Console.WriteLine(output);
                if (ConsoleCommands.QuitRequested) return 0;
            }
        }
    }
}
