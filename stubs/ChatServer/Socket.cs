// Stands in for the chat backend the client calls (see README): the WebSocket relay.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

public partial class ChatServer
{
    class Conn { public int User; public string Name; public int Chat = -1; }

    readonly Dictionary<string, Conn> _conns = new Dictionary<string, Conn>();

    // Online = the user has an open socket.
    string Status(User u) => _conns.Values.Any(c => c.User == u.Id) ? "Online" : "Offline";

    internal void Opened(string session)
    {
        lock (_lock) _conns[session] = new Conn();
    }

    internal void Closed(string session)
    {
        lock (_lock) _conns.Remove(session);
    }

    // Handles one payload from a session; answers (session id, text) pairs to send.
    internal List<KeyValuePair<string, string>> Route(string session, string data)
    {
        var outgoing = new List<KeyValuePair<string, string>>();
        JObject o;
        try { o = JObject.Parse(data); }
        catch (JsonException) { return outgoing; }
        JToken F(string name) => o.GetValue(name, StringComparison.OrdinalIgnoreCase);
        int Num(string name) => F(name)?.Type == JTokenType.Integer ? (int)F(name) : -1;
        void To(Func<string, Conn, bool> which, string text)
        {
            foreach (var c in _conns.Where(c => which(c.Key, c.Value))) outgoing.Add(new KeyValuePair<string, string>(c.Key, text));
        }
        lock (_lock)
        {
            if (!_conns.TryGetValue(session, out var me)) return outgoing;
            if (F("audioBytes") != null)
            {
                // Voice: the other connections in that chat get it as sent.
                int chat = Num("targetChatId");
                if (chat >= 0) To((id, c) => id != session && c.Chat == chat, data);
            }
            else if (F("jsonString") != null)
            {
                // A sent message: everyone in the target chat, the sender too.
                int chat = Num("targetChatId");
                JObject msg;
                try { msg = JObject.Parse((string)F("jsonString")); }
                catch (Exception) { return outgoing; }
                msg["message"] = F("message");
                if (chat >= 0) To((id, c) => c.Chat == chat, msg.ToString(Formatting.None));
            }
            else if (F("nameToSend")?.Type == JTokenType.String)
            {
                // A friend request accepted: the named user's connections get the new chat.
                string name = (string)F("nameToSend");
                o.Property("nameToSend", StringComparison.OrdinalIgnoreCase).Remove();
                o["nameToSend"] = "APPLYFRIEND";
                To((id, c) => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase), o.ToString(Formatting.None));
            }
            else if (F("userId") != null || F("username") != null)
            {
                // {username, userId} on open; with chatId when a chat is opened.
                var u = Num("userId") > 0 ? UserById(Num("userId")) : null;
                u = u ?? UserByName((string)F("username"));
                me.User = u?.Id ?? 0;
                me.Name = u?.Name ?? (string)F("username");
                if (F("chatId") != null) me.Chat = Num("chatId");
            }
            else if (F("Id") != null)
            {
                // A delete (Id = the message's index in the chat): everyone in the sender's chat.
                string text = JsonConvert.SerializeObject(new { IsDelete = "DELETE", Id = F("Id") });
                int chat = me.Chat;
                if (chat >= 0) To((id, c) => c.Chat == chat, text);
            }
        }
        return outgoing;
    }

    class ChatSocket : WebSocketBehavior
    {
        readonly ChatServer _server;

        public ChatSocket(ChatServer server)
        {
            _server = server;
        }

        protected override void OnOpen() => _server.Opened(ID);

        protected override void OnClose(CloseEventArgs e) => _server.Closed(ID);

        protected override void OnMessage(MessageEventArgs e)
        {
            if (!e.IsText) return;
            foreach (var m in _server.Route(ID, e.Data))
            {
                try { Sessions.SendTo(m.Value, m.Key); }
                catch (Exception) { }
            }
        }
    }
}
