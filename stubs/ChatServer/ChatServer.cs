// Stands in for the chat backend the client calls (not available; see README): in-memory store, HTTP handlers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

// HTTP paths (all POST forms; fields in brackets; JSON unless said otherwise):
//   /login          [email, password]                 UserData {id_user, username, path_image, path_banner}; wrong: {id_user:0, invalid}
//   /check-data     [username, email, password]       200 "ok"; 400/409 reason text
//   /mail           [email, username]                 the fresh 6-digit code as text (also "mailed" to the log)
//   /register       [email, username, password]       UserData of the new user
//   /user-exists    [email]                           "not" or "ok"
//   /update-password [email, password]                "ok"; 404/400 text
//   /image          [imagePath]                       the image's bytes; 404 when none
//   /upload-avatar, /upload-banner [image (file), id_user]  the stored image's path as text
//   /friends        [id_user]                         ConversationData[] of friend chats
//   /groups         [idUser]                          ConversationData[] of groups (status "")
//   /messages       [chat_id, limit, lastTimeMessage] ChatMessage[] (page)
//   /send           [chat_id, sender_id, text, answer_message_id?, files[]*]  ServerMessage
//   /delete         [id]                              "ok"; 404 text
//   /search         [friend, user]                    Search[]; none: [{error}]
//   /add-friend     [id_user, friend]                 "ok"; 4xx text
//   /requests       [id_user]                         FriendRequestData[]; none: {"message":"no requests"}
//   /cancel-request [type, id_user, friend]           "ok"
//   /apply-friend   [id_user, friend]                 ConversationData[] {own entry, friend's entry}
//   /members        [idChat]                          MembersGroupData[]
//   /create-group   [fk_chats, userCreator, username] the new chat id as text (or a text to show)
public partial class ChatServer
{
    class User { public int Id; public string Name, Email, Password, Avatar, Banner; }
    class Chat { public int Id; public bool Group; public string Name; public List<int> Members = new List<int>(); }
    class Message { public int Id, Chat, Sender; public int? Reply; public string Text; public DateTime Time; public List<KeyValuePair<byte[], string>> Images = new List<KeyValuePair<byte[], string>>(); }
    class Fail : Exception { public int Status; public Fail(int status, string text) : base(text) { Status = status; } }
    class Reply { public int Status = 200; public byte[] Body; public string Type; }

    const string TimeFormat = "yyyy-MM-dd HH:mm:ss.ffffff";
    const string DefaultAvatar = "avatars/default.png";

    readonly object _lock = new object();
    readonly List<User> _users = new List<User>();
    readonly List<Chat> _chats = new List<Chat>();
    readonly List<Message> _messages = new List<Message>();
    readonly List<KeyValuePair<int, int>> _requests = new List<KeyValuePair<int, int>>(); // from -> to
    readonly Dictionary<string, byte[]> _images = new Dictionary<string, byte[]>();
    readonly Dictionary<string, string> _codes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, Func<Form, Reply>> _routes;
    readonly Random _random = new Random();
    readonly byte[] _groupIcon;
    int _nextId = 1;
    DateTime _lastTime;
    HttpListener _http;
    WebSocketServer _ws;

    public int HttpPort { get; }
    public int SocketPort { get; }
    public string BaseUrl => "http://127.0.0.1:" + HttpPort;
    public string SocketUrl => "ws://127.0.0.1:" + SocketPort + "/";
    public TextWriter Log { get; set; } = Console.Out;

    public static readonly string[] Paths =
    {
        "/login", "/check-data", "/mail", "/register", "/user-exists", "/update-password", "/image", "/upload-avatar",
        "/upload-banner", "/friends", "/groups", "/messages", "/send", "/delete", "/search", "/add-friend", "/requests",
        "/cancel-request", "/apply-friend", "/members", "/create-group",
    };

    public ChatServer(int httpPort, int socketPort)
    {
        HttpPort = httpPort;
        SocketPort = socketPort;
        _images[DefaultAvatar] = Placeholder(Color.FromArgb(160, 160, 160));
        _groupIcon = Placeholder(Color.FromArgb(110, 130, 170));
        Func<Form, Reply>[] handlers =
        {
            Login, CheckData, Mail, Register, UserExists, UpdatePassword, GetImage, f => Upload(f, false),
            f => Upload(f, true), Friends, Groups, Messages, Send, Delete, Search, AddFriend, Requests,
            CancelRequest, ApplyFriend, Members, CreateGroup,
        };
        _routes = new Dictionary<string, Func<Form, Reply>>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < Paths.Length; i++) _routes[Paths[i]] = handlers[i];
    }

    // The last code "mailed" to that address (null if none), for tests.
    public string LastCode(string email)
    {
        lock (_lock) return _codes.TryGetValue(email.Trim(), out var c) ? c : null;
    }

    public static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    public void Start()
    {
        _http = new HttpListener();
        _http.Prefixes.Add(BaseUrl + "/");
        _http.Start();
        new Thread(Listen) { IsBackground = true, Name = "ChatServer HTTP" }.Start();
        _ws = new WebSocketServer(IPAddress.Loopback, SocketPort);
        _ws.Log.Level = LogLevel.Fatal;
        _ws.AddWebSocketService("/", () => new ChatSocket(this));
        _ws.Start();
    }

    public void Stop()
    {
        try { _http?.Close(); } catch { }
        try { _ws?.Stop(); } catch { }
    }

    void Listen()
    {
        while (true)
        {
            HttpListenerContext ctx;
            try { ctx = _http.GetContext(); }
            catch { return; }
            ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
        }
    }

    void Serve(HttpListenerContext ctx)
    {
        Reply r;
        string path = ctx.Request.Url.AbsolutePath;
        try
        {
            var form = Form.Read(ctx.Request);
            if (!_routes.TryGetValue(path.Length > 1 ? path.TrimEnd('/') : path, out var handler)) throw new Fail(404, "no such path");
            lock (_lock) r = handler(form);
        }
        catch (Fail f) { r = Text(f.Message, f.Status); }
        catch (Exception e) { r = Text(e.Message, 500); }
        Log?.WriteLine($"{ctx.Request.HttpMethod} {path} -> {r.Status}");
        try
        {
            ctx.Response.StatusCode = r.Status;
            ctx.Response.ContentType = r.Type;
            ctx.Response.ContentLength64 = r.Body.Length;
            ctx.Response.OutputStream.Write(r.Body, 0, r.Body.Length);
            ctx.Response.Close();
        }
        catch { }
    }

    // --- answers and helpers ---

    static Reply Text(string text, int status = 200) => new Reply { Status = status, Body = Encoding.UTF8.GetBytes(text ?? ""), Type = "text/plain; charset=utf-8" };
    static Reply Json(object o) => new Reply { Body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(o)), Type = "application/json; charset=utf-8" };

    static string Need(Form f, string key)
    {
        string v = f[key];
        if (string.IsNullOrWhiteSpace(v)) throw new Fail(400, "Пустое поле: " + key);
        return v;
    }

    static int Int(Form f, string key)
    {
        if (!int.TryParse(f[key], NumberStyles.Integer, CultureInfo.InvariantCulture, out int v)) throw new Fail(400, "Неверное значение: " + key);
        return v;
    }

    static byte[] Placeholder(Color c)
    {
        using (var bmp = new Bitmap(64, 64))
        using (var ms = new MemoryStream())
        {
            using (var g = Graphics.FromImage(bmp)) g.Clear(c);
            bmp.Save(ms, ImageFormat.Png);
            return ms.ToArray();
        }
    }

    // "WxH" read from the bytes; throws Fail when they are not an image.
    static string Resolution(byte[] bytes)
    {
        try
        {
            using (var ms = new MemoryStream(bytes))
            using (var img = Image.FromStream(ms)) return img.Width + "x" + img.Height;
        }
        catch (Exception) { throw new Fail(400, "Файл не является изображением"); }
    }

    User UserById(int id) => _users.Find(u => u.Id == id);
    User UserByName(string name) => name == null ? null : _users.Find(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase));
    User UserByEmail(string email) => email == null ? null : _users.Find(u => string.Equals(u.Email, email.Trim(), StringComparison.OrdinalIgnoreCase));
    User MustUser(int id) => UserById(id) ?? throw new Fail(404, "Пользователь не найден");
    Chat FriendChat(int a, int b) => _chats.Find(c => !c.Group && c.Members.Contains(a) && c.Members.Contains(b));
    bool Pending(int a, int b) => _requests.Any(r => (r.Key == a && r.Value == b) || (r.Key == b && r.Value == a));
    string Image64(string path) => path != null && _images.TryGetValue(path, out var b) ? Convert.ToBase64String(b) : null;
    string Avatar64(User u) => Image64(u.Avatar) ?? Image64(DefaultAvatar);
    static object UserData(User u) => new { id_user = u.Id, username = u.Name, path_image = u.Avatar, path_banner = u.Banner };
    object Conversation(int chat, User u) => new { idChat = chat, name = u.Name, status = Status(u), base64Image = Avatar64(u), base64Banner = Image64(u.Banner) };
    static string Format(DateTime t) => t.ToString(TimeFormat, CultureInfo.InvariantCulture);

    // --- accounts ---

    Reply Login(Form f)
    {
        var u = UserByEmail(f["email"]);
        if (u == null || u.Password != f["password"]) return Json(new { id_user = 0, invalid = "Неверная почта или пароль" });
        return Json(UserData(u));
    }

    void CheckFree(Form f, bool needPassword)
    {
        string name = Need(f, "username"), email = Need(f, "email");
        if (needPassword) Need(f, "password");
        if (!email.Contains("@")) throw new Fail(400, "Неверный адрес почты");
        if (UserByName(name) != null) throw new Fail(409, "Это имя пользователя уже занято");
        if (UserByEmail(email) != null) throw new Fail(409, "Эта почта уже зарегистрирована");
    }

    Reply CheckData(Form f)
    {
        CheckFree(f, true);
        return Text("ok");
    }

    Reply Mail(Form f)
    {
        string email = Need(f, "email").Trim();
        string code = _random.Next(0, 1000000).ToString("D6");
        _codes[email] = code;
        Log?.WriteLine($"MAIL to {email}: code {code}");
        return Text(code);
    }

    Reply Register(Form f)
    {
        CheckFree(f, true);
        var u = new User { Id = _nextId++, Name = f["username"], Email = f["email"].Trim(), Password = f["password"], Avatar = DefaultAvatar };
        _users.Add(u);
        return Json(UserData(u));
    }

    Reply UserExists(Form f) => Text(UserByEmail(f["email"]) == null ? "not" : "ok");

    Reply UpdatePassword(Form f)
    {
        var u = UserByEmail(Need(f, "email")) ?? throw new Fail(404, "Пользователя с такой почтой нет");
        u.Password = Need(f, "password");
        return Text("ok");
    }

    // --- images ---

    Reply GetImage(Form f)
    {
        string path = f["imagePath"];
        if (path == null || !_images.TryGetValue(path, out var bytes)) throw new Fail(404, "Изображение не найдено");
        bool png = bytes.Length > 3 && bytes[0] == 0x89 && bytes[1] == 'P';
        return new Reply { Body = bytes, Type = png ? "image/png" : "image/jpeg" };
    }

    Reply Upload(Form f, bool banner)
    {
        var u = MustUser(Int(f, "id_user"));
        var part = f.Parts.FirstOrDefault(p => p.Key == "image");
        if (part.Value == null || part.Value.Length == 0) throw new Fail(400, "Нет файла");
        Resolution(part.Value);
        string path = (banner ? "banners/" : "avatars/") + u.Id + "-" + _nextId++ + ".jpg";
        _images[path] = part.Value;
        if (banner) u.Banner = path;
        else u.Avatar = path;
        return Text(path);
    }

    // --- lists ---

    Reply Friends(Form f)
    {
        int me = Int(f, "id_user");
        return Json(_chats.Where(c => !c.Group && c.Members.Contains(me))
            .Select(c => Conversation(c.Id, UserById(c.Members.First(m => m != me)))).ToList());
    }

    Reply Groups(Form f)
    {
        int me = Int(f, "idUser");
        return Json(_chats.Where(c => c.Group && c.Members.Contains(me)).Select(c => new
        {
            idChat = c.Id, name = c.Name, status = "", base64Image = Convert.ToBase64String(_groupIcon), base64Banner = (string)null,
        }).ToList());
    }

    Reply Members(Form f)
    {
        int id = Int(f, "idChat");
        var chat = _chats.Find(c => c.Id == id) ?? throw new Fail(404, "Чат не найден");
        return Json(chat.Members.Select(UserById).Select(u => new { username = u.Name, base64Image = Avatar64(u), status = Status(u) }).ToList());
    }

    // --- messages ---

    object Images(Message m) => m.Images.Select(i => new { base64Image = Convert.ToBase64String(i.Key), resolution = i.Value }).ToList();

    object Answer(Message m)
    {
        var r = m.Reply == null ? null : _messages.Find(x => x.Id == m.Reply);
        var u = r == null ? null : UserById(r.Sender);
        return new { username = u?.Name, text = r?.Text, base64ImageAvatar = u == null ? null : Avatar64(u) };
    }

    Reply Messages(Form f)
    {
        int chatId = Int(f, "chat_id"), limit = Int(f, "limit");
        if (limit <= 0) limit = int.MaxValue;
        if (!_chats.Any(c => c.Id == chatId)) throw new Fail(404, "Чат не найден");
        var all = _messages.Where(m => m.Chat == chatId).ToList(); // oldest first
        IEnumerable<Message> page;
        string last = f["lastTimeMessage"];
        if (string.IsNullOrWhiteSpace(last))
        {
            page = all.Skip(Math.Max(0, all.Count - limit));
        }
        else
        {
            if (!DateTime.TryParseExact(last.Trim(), TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var t)
                && !DateTime.TryParse(last, CultureInfo.InvariantCulture, DateTimeStyles.None, out t))
            {
                throw new Fail(400, "Неверное время: " + last);
            }
            page = all.Where(m => m.Time < t).Reverse().Take(limit);
        }
        return Json(page.Select(m =>
        {
            var u = UserById(m.Sender);
            return new { id = m.Id, username = u.Name, text = m.Text, time = Format(m.Time), base64AvatarImage = Avatar64(u), base64Images = Images(m), answerMessage = Answer(m) };
        }).ToList());
    }

    Reply Send(Form f)
    {
        int chatId = Int(f, "chat_id"), senderId = Int(f, "sender_id");
        var chat = _chats.Find(c => c.Id == chatId) ?? throw new Fail(404, "Чат не найден");
        var u = MustUser(senderId);
        if (!chat.Members.Contains(senderId)) throw new Fail(403, "Вы не участник этого чата");
        var m = new Message { Id = _nextId++, Chat = chatId, Sender = senderId, Text = f["text"] ?? "" };
        foreach (var p in f.Parts.Where(p => p.Key == "files[]" && p.Value.Length > 0))
        {
            m.Images.Add(new KeyValuePair<byte[], string>(p.Value, Resolution(p.Value)));
        }
        if (m.Text.Length == 0 && m.Images.Count == 0) throw new Fail(400, "Пустое сообщение");
        if (int.TryParse(f["answer_message_id"], out int reply) && _messages.Any(x => x.Id == reply && x.Chat == chatId)) m.Reply = reply;
        // Microsecond times, strictly increasing, so paging by time never repeats or skips one.
        var now = DateTime.Now;
        m.Time = new DateTime(now.Ticks - now.Ticks % 10);
        if (m.Time <= _lastTime) m.Time = _lastTime.AddTicks(10);
        _lastTime = m.Time;
        _messages.Add(m);
        return Json(new { id = m.Id, fromUsername = u.Name, message = m.Text, base64ImageAvatar = Avatar64(u), base64Images = Images(m), answerMessage = Answer(m) });
    }

    Reply Delete(Form f)
    {
        int id = Int(f, "id");
        if (_messages.RemoveAll(m => m.Id == id) == 0) throw new Fail(404, "Сообщение не найдено");
        return Text("ok");
    }

    // --- friends ---

    Reply Search(Form f)
    {
        string q = f["friend"]?.Trim(), me = f["user"];
        var self = UserByName(me);
        var found = string.IsNullOrEmpty(q) ? new List<object>() : _users
            .Where(u => u != self && !string.Equals(u.Name, me, StringComparison.OrdinalIgnoreCase) && u.Name.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0)
            .Select(u => (object)new
            {
                username = u.Name,
                status = self == null ? null : FriendChat(self.Id, u.Id) != null ? "friend" : Pending(self.Id, u.Id) ? "" : null,
                base64Image = Avatar64(u),
            }).ToList();
        if (found.Count == 0) return Json(new[] { new { error = "Пользователь не найден" } });
        return Json(found);
    }

    Reply AddFriend(Form f)
    {
        var me = MustUser(Int(f, "id_user"));
        var friend = UserByName(f["friend"]) ?? throw new Fail(404, "Пользователь не найден");
        if (friend == me) throw new Fail(400, "Нельзя добавить самого себя");
        if (FriendChat(me.Id, friend.Id) != null) throw new Fail(409, "Этот пользователь уже Вам друг");
        if (Pending(me.Id, friend.Id)) throw new Fail(409, "Заявка уже есть");
        _requests.Add(new KeyValuePair<int, int>(me.Id, friend.Id));
        return Text("ok");
    }

    Reply Requests(Form f)
    {
        int me = Int(f, "id_user");
        var list = _requests.Where(r => r.Key == me || r.Value == me).Select(r =>
        {
            var other = UserById(r.Key == me ? r.Value : r.Key);
            return new { Username = other.Name, Type = r.Key == me ? "outgoing" : "incoming", State = Status(other), base64Image = Avatar64(other) };
        }).ToList();
        if (list.Count == 0) return Json(new { message = "no requests" });
        return Json(list);
    }

    Reply CancelRequest(Form f)
    {
        int me = Int(f, "id_user");
        var friend = UserByName(f["friend"]);
        if (friend != null) _requests.RemoveAll(r => (r.Key == me && r.Value == friend.Id) || (r.Key == friend.Id && r.Value == me));
        return Text("ok");
    }

    Reply ApplyFriend(Form f)
    {
        var me = MustUser(Int(f, "id_user"));
        var friend = UserByName(f["friend"]) ?? throw new Fail(404, "Пользователь не найден");
        var chat = FriendChat(me.Id, friend.Id);
        if (chat == null)
        {
            if (!_requests.Any(r => r.Key == friend.Id && r.Value == me.Id)) throw new Fail(404, "Заявка не найдена");
            chat = new Chat { Id = _nextId++, Members = { friend.Id, me.Id } };
            _chats.Add(chat);
        }
        _requests.RemoveAll(r => (r.Key == me.Id && r.Value == friend.Id) || (r.Key == friend.Id && r.Value == me.Id));
        return Json(new[] { Conversation(chat.Id, me), Conversation(chat.Id, friend) });
    }

    // --- groups ---

    Reply CreateGroup(Form f)
    {
        var creator = MustUser(Int(f, "userCreator"));
        JArray chats;
        try { chats = JArray.Parse(Need(f, "fk_chats")); }
        catch (JsonException) { throw new Fail(400, "Неверный список чатов"); }
        var members = new List<int> { creator.Id };
        foreach (var entry in chats)
        {
            var u = UserByName((string)entry["username"]);
            var chat = u == null ? null : FriendChat(creator.Id, u.Id);
            if (chat == null || chat.Id != (int?)entry["id"]) return Text("Можно добавить только друзей");
            if (!members.Contains(u.Id)) members.Add(u.Id);
        }
        if (members.Count < 3) return Text("Выберите хотя бы двух друзей");
        var group = new Chat { Id = _nextId++, Group = true, Members = members, Name = string.Join(", ", members.Select(id => UserById(id).Name)) };
        _chats.Add(group);
        return Text(group.Id.ToString(CultureInfo.InvariantCulture));
    }
}
