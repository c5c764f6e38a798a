/*
 * Tests the chat screen with two fresh users, a and b, made friends with one shared chat. a is
 * driven through the client UI, and b is played from the outside: messages are stored by HTTP and,
 * after Join, relayed on a raw WebSocket that also records every non-audio frame b receives. Each
 * test gets its own temp directory for images, the clipboard file named in MESSENGER_CLIPBOARD and
 * captured output; Dispose closes the socket, clears the variable and deletes the directory.
 * Checks read the scene through Client paths and the G singletons, and compare with the server's
 * stored history.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WebSocketSharp;
using Xunit;
using Object = UnityEngine.Object;

[Collection("scene")]
public class ChatTests : IDisposable
{
    /// <summary>
    /// Scene paths used throughout: the message list, the input field, the attached-image strip,
    /// the photo viewer and the send button.
    /// </summary>
    const string Msgs = "Canvas/Chat/Messages/Viewport/Content", Field = "Canvas/Chat/Input/Background/MessageInput",
        Attached = "Canvas/Chat/Input/AttachedImages/Content", Viewer = "Canvas/Viewer/Background", Send = "Canvas/Chat/Input/Background/SendButton";
    readonly ChatServer _server;
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own directory and, through
    /// the constructor, its own pair of users and chat.
    /// </summary>
    readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "chat-" + Guid.NewGuid().ToString("N"))).FullName;
    readonly (int id, string name) _a, _b;
    readonly int _chat;
    /// <summary>
    /// Frames arrive on the socket's thread while the test thread reads them, hence the concurrent
    /// queue.
    /// </summary>
    readonly ConcurrentQueue<JObject> _got = new ConcurrentQueue<JObject>();
    WebSocket _socket;

    public ChatTests(ServerFixture fixture)
    {
        _server = fixture.Server;
        _a = User("a");
        _b = User("b");
        Client.Post(_server, "addFriend", "id_user", _a.id + "", "friend", _b.name);
        // b's only friend is a, so the first conversation returned is their shared chat.
        _chat = Client.Post<ConversationData[]>(_server, "applyFriend", "id_user", _b.id + "", "friend", _a.name)[0].idChat;
        // The client's clipboard goes through this file: Clip writes it for a paste, and the copy
        // test reads the client's copy back from it.
        Environment.SetEnvironmentVariable("MESSENGER_CLIPBOARD", Path.Combine(_dir, "clip.dib"));
    }

    public void Dispose()
    {
        _socket?.Close();
        Environment.SetEnvironmentVariable("MESSENGER_CLIPBOARD", null);
        Directory.Delete(_dir, true);
    }

    (int id, string name) User(string tag)
    {
        // Builds, for example, "c1a2b3c4db" for tag "b"; the address is that name at x.com and the
        // password is always pw.
        string n = "c" + Guid.NewGuid().ToString("N").Substring(0, 8) + tag;
        return (Client.Post<UserData>(_server, "register", "email", n + "@x.com", "username", n, "password", "pw").id_user, n);
    }

    // A message stored through the server (as the other client sends it); relayed live when the friend is in the chat.
    int Post((int id, string name) u, string text, int reply = 0)
    {
        // Before Join, _socket is null and the message is only stored, so a sees it when loading
        // history. After Join it is also relayed with the server's JSON, and the new id is read
        // from that JSON.
        string json = Client.Post(_server, "send", "chat_id", _chat + "", "sender_id", u.id + "", "text", text, "answer_message_id", reply + "");
        _socket?.Send(JsonConvert.SerializeObject(new { message = text, jsonString = json, targetChatId = _chat }));
        return (int)JObject.Parse(json)["id"];
    }

    // The friend, b, as a second client with the chat open.
    void Join()
    {
        _socket = new WebSocket(_server.SocketUrl);
        _socket.OnMessage += (s, e) =>
        {
            var o = JObject.Parse(e.Data);
            // Audio frames are dropped so Got counts only chat and delete frames.
            if (o["audioBytes"] == null) _got.Enqueue(o);
        };
        _socket.Connect();
        // The first frame tells the server who b is and which chat b has open, so frames for this
        // chat are delivered to b.
        _socket.Send(JsonConvert.SerializeObject(new { username = _b.name, userId = _b.id, chatId = _chat }));
    }

    // a logs in and opens the chat; waits for its first page of count messages.
    void Open(int count, int limit = 15)
    {
        Client.Start(_server);
        Client.Login(_a.name + "@x.com", "pw");
        // Limit is set after login but before the row is clicked, so the first page already uses
        // it.
        G.ChatView.Limit = limit;
        Client.Run("click Canvas/Sidebar/FriendList/Viewport/Content/0");
        // Waits until the row holds its loaded messages, loading has ended and the expected number
        // of views exists; then a short wait lets layout settle.
        Client.Until(() => Client.Find<DiscussionView>("Canvas/Sidebar/FriendList/Viewport/Content/0").ChatMessages != null && !G.ChatView.IsLoading && Client.Count(Msgs) == count);
        Client.Run("wait 0.1");
    }

    /// <summary>
    /// Heads counts a message as starting a group when its username label is shown.
    /// </summary>
    static MessageView Msg(int i) => Client.Find<MessageView>(Msgs + "/" + i);
    static IEnumerable<MessageView> Views() => G.ChatView.Content.Cast<Transform>().Select(t => t.GetComponent<MessageView>());
    static string[] Texts() => Views().Select(v => v.Message.text).ToArray();
    static bool[] Heads() => Views().Select(v => v.Username.gameObject.activeSelf).ToArray();
    /// <summary>
    /// Used as the whole stored history of the shared chat: limit 0 and an empty lastTimeMessage.
    /// </summary>
    ChatMessage[] History() => Client.Post<ChatMessage[]>(_server, "messages", "chat_id", _chat + "", "limit", "0", "lastTimeMessage", "");
    /// <summary>
    /// Spins for up to 5 seconds until at least n frames match, fails otherwise, and returns every
    /// match, which may be more than n.
    /// </summary>
    JObject[] Got(Func<JObject, bool> match, int n)
    {
        Assert.True(SpinWait.SpinUntil(() => _got.Count(match) >= n, 5000));
        return _got.Where(match).ToArray();
    }

    /// <summary>
    /// Color32 default is transparent black (0, 0, 0, 0), so plain Solid gives a clear image.
    /// </summary>
    static Sprite Solid(int w, int h, Color32 c = default)
    {
        var t = new Texture2D(w, h);
        t.SetPixels32(Enumerable.Repeat(c, w * h).ToArray());
        t.Apply();
        return Sprite.Create(t, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f));
    }

    string Png(string name, int w, int h)
    {
        string p = Path.Combine(_dir, name);
        File.WriteAllBytes(p, Solid(w, h, new Color32(200, 30, 30, 255)).texture.EncodeToPNG());
        return p;
    }

    // A 32-bit bottom-up DIB on the clipboard, as another program copies it.
    void Clip(int w, int h, byte b, byte g, byte r)
    {
        // Writes a 40-byte BITMAPINFOHEADER: size 40, width and height at offsets 0, 4 and 8, one
        // plane at 12, 32 bits at 14, then BGRA pixels. For 160×120 that is 40 + 76800 bytes.
        var d = new byte[40 + w * h * 4];
        new[] { 40, w, h }.SelectMany(BitConverter.GetBytes).ToArray().CopyTo(d, 0);
        (d[12], d[14]) = (1, 32);
        for (int i = 40; i < d.Length; i += 4) (d[i], d[i + 1], d[i + 2], d[i + 3]) = (b, g, r, 255);
        File.WriteAllBytes(Path.Combine(_dir, "clip.dib"), d);
    }


    /// <summary>
    /// These POSIX calls from libc tie the capture to Unix-like systems.
    /// </summary>
    [DllImport("libc")] static extern int dup(int fd);
    [DllImport("libc")] static extern int dup2(int fd, int to);
    [DllImport("libc")] static extern int close(int fd);

    // What is printed on standard output (the tray notification stand-in prints there) while act runs.
    string Stdout(Action act)
    {
        string path = Path.Combine(_dir, "out.txt");
        // Saves the real stdout descriptor, then points descriptor 1 at the file. Disposing the
        // stream closes only its own handle, while descriptor 1 keeps a duplicate, so output still
        // lands there. The finally block restores stdout before the file is read.
        int saved = dup(1);
        using (var f = File.Create(path)) dup2((int)f.SafeFileHandle.DangerousGetHandle(), 1);
        try { act(); }
        finally { dup2(saved, 1); close(saved); }
        return File.ReadAllText(path);
    }

    [Fact]
    public void OpenChatShowsGroupedHistoryAndOlderPagesAbove()
    {
        // Senders a,a,a,b,b,b,...; m20 replies to m18.
        var ids = new List<int>();
        // (i - 1) / 3 % 2 gives senders a for m1 to m3, b for m4 to m6, a for m7 to m9, and so on;
        // ids[17] is m18, the message m20 replies to.
        for (int i = 1; i <= 20; i++) ids.Add(Post((i - 1) / 3 % 2 == 0 ? _a : _b, "m" + i, i == 20 ? ids[17] : 0));
        // A third user, c, with one message in a separate chat gives the sidebar a second row,
        // index 1.
        var c = User("c");
        Client.Post(_server, "addFriend", "id_user", _a.id + "", "friend", c.name);
        int chatC = Client.Post<ConversationData[]>(_server, "applyFriend", "id_user", c.id + "", "friend", _a.name)[0].idChat;
        Client.Post(_server, "send", "chat_id", chatC + "", "sender_id", c.id + "", "text", "c1", "answer_message_id", "0");
        Open(15);
        // With a limit of 15 out of 20, the first page is m6 to m20.
        Assert.Equal(Enumerable.Range(6, 15).Select(i => "m" + i), Texts());
        // Heads fall where the sender changes ((i - 1) % 3 == 0), on m6 as the first message of
        // the page, and on m20 as a reply.
        Assert.Equal(Enumerable.Range(6, 15).Select(i => (i - 1) % 3 == 0 || i == 6 || i == 20), Heads());
        Assert.Equal("m18", Msg(14).AnswerView.Message.text);
        // Scrolling far up reaches the top and loads the older page; afterwards m6 is still
        // expected to be headed.
        Client.Run("scroll Canvas/Chat/Messages 100000");
        Client.Until(() => Client.Count(Msgs) == 20 && !G.ChatView.IsMoreLoading);
        Client.Run("wait 0.6");
        Assert.Equal(Enumerable.Range(1, 20).Select(i => "m" + i), Texts());
        Assert.Equal(Enumerable.Range(1, 20).Select(i => (i - 1) % 3 == 0 || i == 6 || i == 20), Heads());
        // At the top, the scroll-down button is fully visible; clicking it scrolls to the bottom,
        // and it fades to alpha 0.
        var move = G.ChatView.MoveItDown;
        Client.Run("scroll Canvas/Chat/Messages 100000", "wait 0.6");
        Assert.Equal(1f, move.ScrollRect.verticalNormalizedPosition, 2);
        Assert.Equal(1f, move.Image.color.a, 2);
        Client.Run("click Canvas/Chat/Messages/ScrollDown", "wait 0.7");
        Assert.Equal(0f, move.ScrollRect.verticalNormalizedPosition, 2);
        Assert.Equal(0f, move.Image.color.a, 2);
        Assert.Equal(20, Client.Count(Msgs));

        // A live reply, then the open chat's row again, chat c, and back: the reply is still there.
        Join();
        // b's reply to m18 arrives live, making 21 views.
        Post(_b, "live", ids[17]);
        Client.Until(() => Client.Count(Msgs) == 21);
        const string rows = "Canvas/Sidebar/FriendList/Viewport/Content/";
        Client.Run("click " + rows + "0", "click " + rows + "1");
        Client.Until(() => Texts().SequenceEqual(new[] { "c1" }) && !G.ChatView.IsLoading);
        Client.Run("click " + rows + "0");
        // Coming back reloads a first page of 15, and the live reply is kept as the 16th, still
        // pointing at m18.
        Client.Until(() => Client.Count(Msgs) == 16 && !G.ChatView.IsLoading);
        Assert.Equal(("live", "m18"), (Msg(15).Message.text, Msg(15).AnswerView.Message.text));

        // Chat c clicked while b's history is being fetched, then while it is being laid out: only c's message stays.
        Client.Run("click " + rows + "1", "click " + rows + "0", "click " + rows + "1");
        Client.Until(() => !G.ChatView.IsLoading);
        Client.Run("wait 0.5");
        Assert.Equal(new[] { "c1" }, Texts());
        // Switches to c after at least two of b's views exist, while the rest is still being laid
        // out.
        Client.Run("click " + rows + "0");
        Client.Until(() => Client.Count(Msgs) >= 2);
        Client.Run("click " + rows + "1");
        Client.Until(() => !G.ChatView.IsLoading);
        Client.Run("wait 0.5");
        Assert.Equal(new[] { "c1" }, Texts());
    }

    [Fact]
    public void SentMessageShowsOnBothSidesGroupedAndNotifiesReceiver()
    {
        Join();
        Open(0);
        // The receiver's notification is printed, so output is captured while the messages are
        // exchanged.
        string output = Stdout(() =>
        {
            Client.Run("type " + Field + " hello", "key Return");
            Client.Until(() => Client.Count(Msgs) == 1);
            Assert.Equal("", Client.Find<TMP_InputField>(Field).text);
            Client.Run("type " + Field + " again", "click " + Send);
            Client.Until(() => Client.Count(Msgs) == 2);
            Post(_b, "hi a");
            Client.Until(() => Client.Count(Msgs) == 3);
            // A blank message sent with Return adds nothing, so the texts stay at three.
            Client.Run("type " + Field + " ", "key Return", "wait 0.3");
        });
        Assert.Equal(new[] { "hello", "again", "hi a" }, Texts());
        // a's second message joins a's group; b's message starts a new one.
        Assert.Equal(new[] { true, false, true }, Heads());
        Assert.Equal(new[] { "hello", "again" }, Got(o => (string)o["fromUsername"] == _a.name, 2).Select(o => (string)o["message"]));
        // Only b's incoming message notifies; a's own messages do not.
        Assert.True(output.Contains("Notification: " + _b.name + ": hi a") && !output.Contains("Notification: " + _a.name), output);
        Assert.Equal(3, History().Length);

        // A failed upload puts the text back and shows the error.
        MessageSender.Instance.URLSender += "-gone";
        Client.Run("type " + Field + " lost", "key Return");
        Client.Until(() => Client.Find<TMP_InputField>(Field).text == "lost");
        Assert.StartsWith("Ошибка: ", Client.Text("Canvas/MessageBox(Clone)/Text"));
    }

    [Fact]
    public void PhotosAttachPasteRemoveSendAndView()
    {
        Join();
        Open(0);
        // AnswerDialog answers the next file dialog on its own thread with two quoted paths; Join
        // waits until it has answered.
        var dialog = Client.AnswerDialog("\"" + Png("r.png", 300, 200) + "\" \"" + Png("g.png", 200, 300) + "\"");
        Client.Run("click Canvas/Chat/Input/Background/AttachButton");
        dialog.Join();
        Client.Until(() => Client.Count(Attached) == 2);
        // Puts a 160×120 image on the clipboard with blue 0, green 220 and red 230.
        Clip(160, 120, 0, 220, 230);
        Client.Run("type " + Field + " photos", "key V ctrl");
        // The widths are those of the two files in order, then the pasted clipboard image.
        Assert.Equal(new[] { 300f, 200f, 160f }, G.ChatView.ListImageInChat.AttachedImageViews.Select(v => v.Image.sprite.rect.width));
        // Removing index 1 drops g.png, so only the 300×200 and 160×120 images are sent, in that
        // order.
        Client.Run("click " + Attached + "/1/ButtonDelete", "click " + Send);
        Client.Until(() => Client.Count(Msgs) == 1 && Msg(0).ImageGrid.MessageImagesView.Count == 2);
        Assert.False(Client.Find("Canvas/Chat/Input/AttachedImages").activeSelf);
        var sent = Got(o => (string)o["message"] == "photos", 1)[0];
        Assert.Equal(new[] { "300x200", "160x120" }, sent["base64Images"].Select(i => (string)i["resolution"]));
        var photos = Msg(0).ImageGrid.MessageImagesView;
        Assert.Equal(new[] { 300f, 160f }, photos.Select(p => p.Image.sprite.rect.width));
        // Photos in one row share a height.
        Assert.Equal(photos[0].GetComponent<RectTransform>().sizeDelta.y, photos[1].GetComponent<RectTransform>().sizeDelta.y, 2);

        var image = Client.Find<Image>(Viewer + "/Content/Media/Image");
        // On the last photo, Forward's text hides; on the first, Back's does.
        Client.Run("click " + Msgs + "/0/Photos/Content/1");
        Assert.Same(photos[1].Image.sprite, image.sprite);
        Assert.False(Client.Find(Viewer + "/Forward/Text").activeSelf);
        Client.Run("click " + Viewer + "/Back");
        Assert.Same(photos[0].Image.sprite, image.sprite);
        Assert.False(Client.Find(Viewer + "/Back/Text").activeSelf);
        Client.Run("click " + Viewer + "/Forward");
        Assert.Same(photos[1].Image.sprite, image.sprite);
        string jpg = Path.Combine(_dir, "saved.jpg");
        dialog = Client.AnswerDialog(jpg);
        Client.Run("click " + Viewer + "/Save", "wait 0.3");
        dialog.Join();
        var saved = new Texture2D(2, 2);
        Assert.True(saved.LoadImage(File.ReadAllBytes(jpg)));
        // The save dialog chose a .jpg name; the file starts with 0xFF, as JPEG data does, and
        // keeps the 160×120 size.
        Assert.Equal((0xFF, 160, 120), (File.ReadAllBytes(jpg)[0], saved.width, saved.height));
        Client.Run("click " + Viewer + "/Close");
        Assert.False(Client.Find(Viewer).activeSelf);
    }

    [Fact]
    public void MessageActionsHoverMenuCopyReplyAndDelete()
    {
        Post(_b, "first");
        Post(_b, "second");
        Post(_a, "third");
        Join();
        Open(3);
        // Hovering the message and then the hint panel keeps the hint open; right-click opens the
        // other menu, and Copy puts the text on the clipboard and closes that menu.
        Client.Run("enter " + Msgs + "/0", "enter Canvas/HintAction");
        Assert.True(G.HintAction.gameObject.activeSelf);
        Client.Run("rclick " + Msgs + "/0");
        Assert.True(G.AnotherAction.gameObject.activeSelf);
        Client.Run("click Canvas/AnotherAction/Copy");
        Assert.Equal("first", GUIUtility.systemCopyBuffer);
        Assert.False(G.AnotherAction.gameObject.activeSelf);
        Client.Run("click Canvas/HintAction/Answer");
        Assert.Equal("Отвечает на " + _b.name, Client.Find<TMP_Text>("Canvas/Chat/Input/AnswerPanel/Text").text);
        Client.Run("key Escape");
        Assert.False(Client.Find("Canvas/Chat/Input/AnswerPanel").activeSelf);
        // The pointer leaves the window: the raycast hits nothing.
        Msg(0).OnPointerExit(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        Assert.False(G.HintAction.gameObject.activeSelf);
        // Leaving the message for the chat area hides the hint panel.
        Client.Run("enter " + Msgs + "/0", "exit " + Msgs + "/0 Canvas/Chat");
        Assert.False(G.HintAction.gameObject.activeSelf);
        Client.Run("enter " + Msgs + "/0", "click Canvas/HintAction/Answer", "type " + Field + " yes", "key Return");
        Client.Until(() => Client.Count(Msgs) == 4);
        Assert.Equal((true, _b.name, "first"), (Msg(3).AnswerView.Panel.gameObject.activeSelf, Msg(3).AnswerView.Username.text, Msg(3).AnswerView.Message.text));
        // The relayed frame carries the replied-to message's text.
        Assert.Equal("first", (string)Got(o => (string)o["message"] == "yes", 1)[0]["answerMessage"]["text"]);
        // A resize keeps the reply's extra height over the plain headed message above it.
        float H(int i) => Msg(i).GetComponent<RectTransform>().sizeDelta.y;
        // The reply's extra height over the headed plain message above it must survive a 10-unit
        // widening, to within 0.1.
        float extra = H(3) - H(2);
        G.ChatView.GetComponent<RectTransform>().sizeDelta += new Vector2(10, 0);
        Client.Run("wait 0.1");
        Assert.Equal(extra, H(3) - H(2), 1);

        // Deletes index 1 ("second") through the menu and its confirmation.
        Client.Run("enter " + Msgs + "/1", "rclick " + Msgs + "/1", "click Canvas/AnotherAction/DeleteItem", "click Canvas/AnotherAction/Warning/Delete");
        Client.Until(() => Client.Count(Msgs) == 3);
        Assert.Equal(new[] { "first", "third", "yes" }, Texts());
        // The delete frame identifies the message by its position in the list, 1, not by a
        // database id.
        Assert.Equal(1, (int)Got(o => (string)o["IsDelete"] == "DELETE", 1)[0]["Id"]);
        Assert.True(SpinWait.SpinUntil(() => History().Length == 3, 5000));
        Assert.Equal(new[] { "first", "third", "yes" }, History().Select(m => m.text));
    }

    [Fact]
    public void OlderPagesFollowTheCursorInOrderWithoutRepeatsOrGaps()
    {
        // p1 to p10 alternate senders; Open(3, 3) shows p8 to p10.
        for (int i = 1; i <= 10; i++) Post(i % 2 == 0 ? _a : _b, "p" + i);
        Open(3, 3);
        // A failed request leaves nothing blocked.
        string url = G.ChatView.URLGetMessage;
        // A request that fails while loading older pages must clear both loading flags; the real
        // URL is then restored.
        G.ChatView.URLGetMessage = url + "-gone";
        G.ChatView.LoadMoreMessage();
        Client.Until(() => !G.ChatView.IsMoreLoading && !G.ChatView.IsLoading);
        G.ChatView.URLGetMessage = url;
        for (int pages = 1; pages <= 4; pages++)
        {
            G.ChatView.LoadMoreMessage();
            Client.Until(() => !G.ChatView.IsMoreLoading);
            Client.Run("wait 0.1");
            // Each page adds three older messages: page 1 gives p5 to p10; page 3 gives start
            // max(1, -1) = 1 and count min(10, 12) = 10, so p1 to p10; page 4 adds nothing and
            // repeats nothing.
            Assert.Equal(Enumerable.Range(Math.Max(1, 8 - 3 * pages), Math.Min(10, 3 + 3 * pages)).Select(i => "p" + i), Texts());
        }
        Assert.False(G.ChatView.IsLoading);
    }

    [Fact]
    public void GroupsBySenderTimeGapAndReply()
    {
        Open(0);
        string avatar = Convert.ToBase64String(Solid(4, 4).texture.EncodeToPNG());
        ChatMessage M(string user, string time, bool reply = false) => new ChatMessage
        {
            username = user, text = time, time = "2026-03-01 " + time + ":00.000000",
            answerMessage = new AnswerMessageData { username = reply ? "x" : null, base64ImageAvatar = avatar }
        };
        // IsLoading is set by hand because LoadMessages is started directly; the wait below ends
        // when it clears.
        G.ChatView.IsLoading = true;
        G.ChatView.StartCoroutine(G.ChatView.LoadMessages(new List<ChatMessage>
            { M("a", "10:00"), M("a", "10:04"), M("a", "10:07"), M("b", "10:08"), M("b", "10:09", true), M("b", "10:10") }));
        Client.Until(() => !G.ChatView.IsLoading);
        // 10:00 heads, 10:04 joins it, 10:07 starts a new group, 10:08 heads on the change to b,
        // the 10:09 reply heads, and 10:10 joins it.
        Assert.Equal(new[] { true, false, true, true, true, false }, Heads());
        // CurrentUsername follows the newest message's sender, b.
        Assert.Equal("b", G.WebConnection.CurrentUsername);
        // An older page comes newest first and goes on top.
        G.ChatView.StartCoroutine(G.ChatView.LoadMoreMessages(new[] { M("a", "09:59"), M("a", "09:58", true), M("a", "09:57"), M("a", "09:50"), M("b", "09:49"), M("b", "09:48") }));
        Client.Until(() => Client.Count(Msgs) == 12);
        Client.Run("wait 0.1");
        // The newest-first page is placed in time order above 10:00, and 10:00 keeps its head;
        // CurrentUsername is still b, so older pages do not change it.
        Assert.Equal(new[] { "09:48", "09:49", "09:50", "09:57", "09:58", "09:59", "10:00" }, Texts().Take(7));
        Assert.Equal(new[] { true, false, true, true, true, false, true }, Heads().Take(7));
        Assert.Equal("b", G.WebConnection.CurrentUsername);
    }

    [Fact]
    public void ReplyIdIsSentOnlyWhileThePanelIsOpen()
    {
        Post(_b, "q");
        Open(1);
        // Escape closes the reply panel, so "plain" is not a reply. The reply panel closes again
        // after "reply" is sent, so "after" is plain too.
        Client.Run("enter " + Msgs + "/0", "click Canvas/HintAction/Answer", "key Escape", "type " + Field + " plain", "key Return");
        Client.Until(() => Client.Count(Msgs) == 2);
        Client.Run("exit " + Msgs + "/0 Canvas/Chat", "enter " + Msgs + "/0", "click Canvas/HintAction/Answer", "type " + Field + " reply", "key Return");
        Client.Until(() => Client.Count(Msgs) == 3);
        Assert.False(Client.Find("Canvas/Chat/Input/AnswerPanel").activeSelf);
        Client.Run("type " + Field + " after", "key Return");
        Client.Until(() => Client.Count(Msgs) == 4);
        Assert.Equal(new[] { null, null, "q", null }, History().Select(m => m.answerMessage.text));
    }

    [Fact]
    public void DeleteRemovesTheIndexOnBothSidesAlsoBelowOlderPages()
    {
        foreach (var t in new[] { "d0", "d1", "d2", "d3" }) Post(_b, t);
        Join();
        // Two of four messages (d2, d3) show first; one more page brings d0 to d3, and a's own
        // message makes five.
        Open(2, 2);
        G.ChatView.LoadMoreMessage();
        Client.Until(() => Client.Count(Msgs) == 4 && !G.ChatView.IsMoreLoading);
        Client.Run("type " + Field + " mine", "key Return");
        Client.Until(() => Client.Count(Msgs) == 5);
        Client.Run("wait 0.1");
        // The server deletes d1 and b relays the delete by position 1. The view now at index 1,
        // d2, must sit where d1 was.
        float y1 = Msg(1).transform.localPosition.y;
        Client.Post(_server, "delete", "id", History()[1].id + "");
        _socket.Send(JsonConvert.SerializeObject(new { Id = 1 }));
        Client.Until(() => Texts().SequenceEqual(new[] { "d0", "d2", "d3", "mine" }));
        Client.Run("wait 0.1");
        Assert.Equal(y1, Msg(1).transform.localPosition.y, 2);
        // After d1 is gone, index 3 is a's "mine".
        Client.Run("enter " + Msgs + "/3", "rclick " + Msgs + "/3", "click Canvas/AnotherAction/DeleteItem", "click Canvas/AnotherAction/Warning/Delete");
        Client.Until(() => Client.Count(Msgs) == 3);
        // Frames carry positions, 1 then 3. The row's cached first page loses "mine" and keeps d2
        // and d3.
        Assert.Equal(new[] { 1, 3 }, Got(o => (string)o["IsDelete"] == "DELETE", 2).Select(o => (int)o["Id"]));
        Assert.Equal(new[] { "d2", "d3" }, Client.Find<DiscussionView>("Canvas/Sidebar/FriendList/Viewport/Content/0").ChatMessages.Select(m => m.text));
        Assert.True(SpinWait.SpinUntil(() => History().Length == 3, 5000));
        Assert.Equal(new[] { "d0", "d2", "d3" }, History().Select(m => m.text));
    }

    [Fact]
    public void RemovingAttachedPhotosKeepsTheRestAndHidesTheListWhenEmpty()
    {
        Open(0);
        var list = G.ChatView.ListImageInChat;
        list.gameObject.SetActive(true);
        // Three attached images named x, y and z, each 100×80, shown at 200×150.
        foreach (var f in new[] { "x.png", "y.png", "z.png" }) list.AddImage(Solid(100, 80), 200, 150, new Vector2Int(100, 80), f);
        // Removing the middle one leaves x and z; removing the last two empties the list and hides
        // it, and Send then stores nothing.
        Client.Run("click " + Attached + "/1/ButtonDelete");
        Assert.Equal(new[] { "x.png", "z.png" }, list.AttachedImageViews.Select(v => v.FilePath));
        Assert.True(list.gameObject.activeSelf);
        Client.Run("click " + Attached + "/1/ButtonDelete", "click " + Attached + "/0/ButtonDelete");
        Assert.Empty(list.AttachedImageViews);
        Assert.False(list.gameObject.activeSelf);
        Client.Run("click " + Send, "wait 0.3");
        Assert.Empty(History());
    }

    [Fact]
    public void PhotoGridsLayOutRows()
    {
        Client.Start(_server);
        List<Sprite> S(int n) => Enumerable.Range(0, n).Select(_ => Solid(4, 4)).ToList();
        float[] R(IEnumerable<float> v) => v.Select(x => (float)Math.Round(x, 1)).ToArray();
        // Flattens each photo into x, y, width and height, rounded to one decimal.
        float[] Rects(MessageView m) => R(m.ImageGrid.Content.Cast<Transform>().Select(t => (RectTransform)t)
            .SelectMany(r => new[] { r.anchoredPosition.x, r.anchoredPosition.y, r.sizeDelta.x, r.sizeDelta.y }));
        MessageView New() => Object.Instantiate(GameResources.Prefabs.Message, G.ChatView.Content);
        var one = New();
        one.ImageGrid.ArrangePhotos(S(1), new List<string> { "1200x800" });
        // A single 1200×800 photo fills a width of 500, and 500 / 1.5 gives a height of 333.3.
        Assert.Equal(R(new[] { 0, 0, 500, 1000f / 3 }), Rects(one));
        var five = New();
        five.ImageGrid.ArrangePhotos(S(5), new List<string> { "300x200", "200x300", "400x400", "300x200", "300x300" });
        // Row 1 holds aspect ratios 1.5, 2/3 and 1 over 496 units (500 minus two 2-unit gaps), so
        // h1 = 496 / 3.1667 ≈ 156.6. Row 2 holds 1.5 and 1 over 498 units, so h2 = 199.2. Row 2
        // sits at y = −h1 − 2.
        float h1 = 496f / (1.5f + 2f / 3 + 1), h2 = 498f / 2.5f;
        Assert.Equal(R(new[] { 0, 0, 1.5f * h1, h1, 1.5f * h1 + 2, 0, 2f / 3 * h1, h1, 13f / 6 * h1 + 4, 0, h1, h1,
            0, -h1 - 2, 1.5f * h2, h2, 1.5f * h2 + 2, -h1 - 2, h2, h2 }), Rects(five));
        Assert.Equal(h1 + 2 + h2, five.ImageGrid.Content.sizeDelta.y, 1);
        var tall = New();
        tall.ImageGrid.ArrangePhotos(S(2), new List<string> { "100x400", "100x400" });
        // Two 100×400 photos (ratio 0.25) come out 75×300 each, with the second at x = 75 + 2.
        Assert.Equal(R(new[] { 0, 0, 75, 300, 77, 0, 75, 300f }), Rects(tall));
        var fixedGrid = New();
        fixedGrid.ImageGrid.GetComponent<ImageGrid>().CreateAttachedImages(S(3), new List<string> { "300x200", "200x300", "300x200" });
        // This fixed layout uses 5-unit gaps: 300×200 gives 247.5 × (247.5 / 1.5) = 165; 200×300
        // gives 247.5 × 1.5 = 371.25 tall; the third photo sits below at y = −(371.25 + 5).
        Assert.Equal(R(new[] { 0, 0, 247.5f, 165, 252.5f, 0, 247.5f, 371.25f, 0, -376.25f, 247.5f, 165 }), Rects(fixedGrid));
        Assert.Equal(546.25f, fixedGrid.ImageGrid.Content.sizeDelta.y, 2);
        // Laid out again, with a resolution that does not parse (kept square): only the new views count.
        tall.ImageGrid.ArrangePhotos(S(2), new List<string> { "bad", "200x100" });
        Client.Run("wait 0");
        Assert.Equal(2, tall.ImageGrid.MessageImagesView.Count);
        Assert.Equal(R(new[] { 0, 0, 166, 166, 168, 0, 332, 166f }), Rects(tall));
    }

    [Fact]
    public void CopiedPhotoPastesBackAndSavesAsPng()
    {
        Open(0);
        G.ChatView.ListImageInChat.gameObject.SetActive(true);
        // A 40×30 image with red 20, green 120 and blue 220.
        G.ChatView.ListImageInChat.AddImage(Solid(40, 30, new Color32(20, 120, 220, 255)), 200, 150, new Vector2Int(40, 30));
        Client.Run("click " + Send);
        Client.Until(() => Client.Count(Msgs) == 1 && Msg(0).ImageGrid.MessageImagesView.Count == 1);
        string photo = Msgs + "/0/Photos/Content/0";
        Client.Run("enter " + photo, "rclick " + photo, "click Canvas/AnotherAction/Copy", "wait 0.3");
        Assert.Equal("Изображение скопировано!", Client.Find<TMP_Text>("Canvas/MessageBox(Clone)/Text").text);
        byte[] dib = File.ReadAllBytes(Path.Combine(_dir, "clip.dib"));
        // The copied DIB header gives width 40, height 30 and 32 bits per pixel. Pixels are BGRA,
        // so byte 40 is blue, near 220, and byte 42 is red, near 20; the ranges allow for lossy
        // conversion.
        Assert.Equal((40, 30, 32), (BitConverter.ToInt32(dib, 4), BitConverter.ToInt32(dib, 8), (int)BitConverter.ToInt16(dib, 14)));
        Assert.InRange(dib[40], 200, 240);
        Assert.InRange(dib[42], 0, 40);
        Client.Run("type " + Field + " ", "key V ctrl");
        // Pasting reads that DIB back as a 40×30 texture that is still mostly blue.
        var pasted = G.ChatView.ListImageInChat.AttachedImageViews.Single().Image.sprite.texture;
        Assert.Equal((40, 30), (pasted.width, pasted.height));
        Assert.InRange(((Color32)pasted.GetPixel(5, 5)).b, 200, 240);
        string png = Path.Combine(_dir, "saved.png");
        var dialog = Client.AnswerDialog(png);
        Client.Run("click " + photo, "click " + Viewer + "/Save", "wait 0.3");
        dialog.Join();
        // Chosen with a .png name, the saved file starts with the PNG signature bytes.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(png).Take(4));
    }
}
