using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One chat server replacement for the whole run; each test builds a fresh scene against it.
public sealed class ServerFixture : IDisposable
{
    public ChatServer Server { get; } = new ChatServer(ChatServer.FreePort(), ChatServer.FreePort()) { Log = TextWriter.Null };

    public ServerFixture() => Server.Start();

    public void Dispose() => Server.Stop();
}

[CollectionDefinition("scene")]
public class SceneCollection : ICollectionFixture<ServerFixture>
{
}

// Drives the client the way the start does: the scene it builds, its console lines, the frame loop.
public static class Client
{
    static int _users;

    // A fresh scene (Main started) whose PlayerPrefs file is prefs (a new empty one when null).
    public static Main Start(ChatServer server, string prefs = null)
    {
        Player.Reset();
        PlayerPrefs.FilePath = prefs ?? Path.Combine(Path.GetTempPath(), "messenger-test-" + Guid.NewGuid() + ".prefs");
        Main main = Scene.Build(server.BaseUrl, server.SocketUrl);
        Player.RunFor(0.1f);
        return main;
    }

    // Runs console lines; fails the test on an error line.
    public static string Run(params string[] lines)
    {
        var output = new StringBuilder();
        foreach (string line in lines)
        {
            string result = ConsoleCommands.Run(line);
            Assert.False(result.StartsWith("error:"), line + " -> " + result);
            output.AppendLine(result);
            Player.Frame();
        }
        return output.ToString();
    }

    public static void Until(Func<bool> done, float seconds = 10f) => Assert.True(Player.RunUntil(done, seconds), "timed out");

    public static GameObject Find(string path) => ConsoleCommands.Find(path);

    public static T Find<T>(string path) => Find(path).GetComponent<T>();

    public static string Text(string path) => Find<TMPro.TMP_Text>(path).text;

    public static int Count(string path) => Find(path).transform.childCount;

    public static bool Shown(string path) => Find(path).activeSelf;

    // A registered account made straight on the server (name, email, password).
    public static (string name, string email, string password) NewUser(ChatServer server)
    {
        string name = "user" + ++_users + Guid.NewGuid().ToString("N").Substring(0, 6);
        string email = name + "@example.com";
        Post(server, "register", "email", email, "username", name, "password", "pw-" + name);
        return (name, email, "pw-" + name);
    }

    // Logs in through the login panel and waits until it is gone.
    public static void Login(string email, string password)
    {
        Run("type Canvas/Login/Email " + email, "type Canvas/Login/Password " + password, "click Canvas/Login/LoginButton");
        Until(() => !Find("Canvas/Login").activeSelf);
    }

    // Posts a form to one of the server's paths (named as in Scene.Paths) and returns the body.
    public static string Post(ChatServer server, string path, params string[] fields)
    {
        var body = new StringBuilder();
        for (int i = 0; i < fields.Length; i += 2)
            body.Append(i == 0 ? "" : "&").Append(Uri.EscapeDataString(fields[i])).Append('=').Append(Uri.EscapeDataString(fields[i + 1]));
        using var web = new WebClient { Encoding = Encoding.UTF8 };
        web.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
        return web.UploadString(server.BaseUrl + Scene.Paths[path], body.ToString());
    }

    public static T Post<T>(ChatServer server, string path, params string[] fields) => JsonConvert.DeserializeObject<T>(Post(server, path, fields));

    // Answers the next Windows Forms file dialog as a user does: types the name(s) and presses Enter.
    public static Thread AnswerDialog(string names)
    {
        void Xdo(params string[] a)
        {
            var si = new ProcessStartInfo("xdotool") { UseShellExecute = false };
            si.Arguments = string.Join(" ", a.Select(x => "\"" + x.Replace("\"", "\\\"") + "\""));
            using var p = Process.Start(si);
            if (!p.WaitForExit(20000)) p.Kill();
        }
        var t = new Thread(() =>
        {
            Xdo("search", "--sync", "--onlyvisible", "--name", "^File name:$");
            Thread.Sleep(300);
            Xdo("key", "ctrl+a");
            Xdo("type", "--delay", "10", names);
            Xdo("key", "Return");
        }) { IsBackground = true };
        t.Start();
        return t;
    }
}
