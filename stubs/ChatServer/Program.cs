// Stands in for the chat backend the client calls (see README): console entry.
using System;
using System.Threading;

static class Program
{
    static int Main(string[] args)
    {
        int http = 8080, socket = 8081;
        for (int i = 0; i < args.Length; i++)
        {
            bool value = i + 1 < args.Length && int.TryParse(args[i + 1], out _);
            if (args[i] == "--http-port" && value) http = int.Parse(args[++i]);
            else if (args[i] == "--socket-port" && value) socket = int.Parse(args[++i]);
            else
            {
                Console.Error.WriteLine("usage: ChatServer [--http-port N (8080)] [--socket-port N (8081)]");
                return args[i] == "--help" ? 0 : 2;
            }
        }
        var server = new ChatServer(http, socket);
        server.Start();
        Console.WriteLine($"Chat server: HTTP {server.BaseUrl}/ (paths {string.Join(" ", ChatServer.Paths)}), WebSocket {server.SocketUrl}");
        Console.WriteLine("Type quit to stop.");
        Console.CancelKeyPress += (s, e) => server.Stop();
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit") { }
        // No console (stdin closed): run until killed.
        if (line == null) Thread.Sleep(Timeout.Infinite);
        server.Stop();
        return 0;
    }
}
