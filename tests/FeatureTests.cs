/*
 * End-to-end tests of the chat client. Each test registers fresh users and friendships through the
 * server's HTTP endpoints with Client.Post, then starts and drives the client with scripted input
 * commands through Client.Run. It then checks the scene hierarchy, sprites, colours and what the
 * server or a raw WebSocket receives. User, Befriend, GroupPicker and Open build the starting
 * state in that order of dependence. Socket stands in for another user's connection, either to
 * listen or to inject voice packets. Every socket it opens is closed in Dispose.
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
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WebSocketSharp;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Tests in the same xUnit collection run one after another, so they never drive the shared client
/// scene at the same time.
/// </summary>
[Collection("scene")]
public class FeatureTests : IDisposable
{
    /// <summary>
    /// Scene path prefixes that are joined with child names, e.g. Picks + "1/Check" is the check
    /// mark of the second row in the group picker. Picks itself builds on Cg.
    /// </summary>
    const string Friends = "Canvas/Sidebar/FriendList/Viewport/Content/", Cg = "Canvas/CreateGroup/", Picks = Cg + "Content/Scroll/Viewport/Content/",
        Acc = "Canvas/Settings/Window/Account/", Msg = "Canvas/Chat/Input/Background/MessageInput", Prof = "Canvas/Sidebar/Profile/";
    readonly ChatServer _server;
    /// <summary>
    /// "e" plus seven hex digits of a new GUID, so 8 characters. xUnit makes a new instance per
    /// test, so each test registers names no other test uses on the shared server.
    /// </summary>
    readonly string _p = "e" + Guid.NewGuid().ToString("N").Substring(0, 7);
    /// <summary>
    /// Filled by Socket in opening order. The voice tests rely on _sockets[0] being the first
    /// socket they opened, which is b's.
    /// </summary>
    readonly List<WebSocket> _sockets = new List<WebSocket>();

    public FeatureTests(ServerFixture fixture) => _server = fixture.Server;

    /// <summary>
    /// Closes every socket this test opened, so relayed traffic doesn't leak into later tests.
    /// </summary>
    public void Dispose() => _sockets.ForEach(s => s.Close());

    /// <summary>
    /// Returns the handle of the current system cursor. The pointer test casts it to int and
    /// compares it with fixed values.
    /// </summary>
    [DllImport("user32.dll")]
    static extern IntPtr GetCursor();

    (int id, string name) User(string tag)
    {
        string n = _p + tag;
        // Every user gets the same password "pw", which Login relies on.
        return (Client.Post<UserData>(_server, "register", "email", n + "@x.com", "username", n, "password", "pw").id_user, n);
    }

    int Befriend((int id, string name) a, (int id, string name) b)
    {
        // a sends the request by b's name; b then accepts it by a's name.
        Client.Post(_server, "addFriend", "id_user", a.id + "", "friend", b.name);
        // Takes idChat of the first conversation in the accept response; the callers use it as the
        // pair's chat id.
        return Client.Post<ConversationData[]>(_server, "applyFriend", "id_user", b.id + "", "friend", a.name)[0].idChat;
    }

    static void Login((int id, string name) u) => Client.Login(u.name + "@x.com", "pw");

    // A fresh client logged in as a (again after a logout when again), with the chat of the friend named open.
    // a, with friends b and c, in the chat with b, the group picker opened.
    ((int id, string name), (int id, string name), (int id, string name)) GroupPicker()
    {
        var a = User("a");
        var b = User("b");
        var c = User("c");
        Befriend(a, b);
        Befriend(a, c);
        Open(a, b.name);
        // Opening the picker from b's chat makes b's row (row 0) checked and locked, as the group
        // tests assert.
        Client.Run("click Canvas/Chat/Header/CreateGroupButton");
        return (a, b, c);
    }

    void Open((int id, string name) a, string friend, bool again = false)
    {
        // Starts a new client instance, so each call begins at the login screen.
        Client.Start(_server);
        Login(a);
        if (again)
        {
            // Logs out through the profile context menu, so the friend click below runs after a
            // second login in the same client.
            Client.Run("rclick Canvas/Sidebar/Profile", "click Canvas/Sidebar/ProfileMenu/Logout");
            Login(a);
        }
        Client.Run("click " + Friends + friend);
        // Waits for the chat panel, then runs 0.3 s more so the chat finishes loading before the
        // caller asserts.
        Client.Until(() => Client.Find("Canvas/Chat").activeSelf);
        Player.RunFor(0.3f);
    }

    // A socket of user u, as its client registers it, with chat open (0: none); what it receives is queued.
    ConcurrentQueue<string> Socket((int id, string name) u, int chat)
    {
        var q = new ConcurrentQueue<string>();
        var s = new WebSocket(_server.SocketUrl);
        // OnMessage may be raised off the test thread, so messages go into a concurrent queue that
        // Client.Until polls.
        s.OnMessage += (o, e) => q.Enqueue(e.Data);
        s.Connect();
        // The first message registers the socket for the user.
        s.Send(JsonConvert.SerializeObject(new { username = u.name, userId = u.id }));
        // The second message marks the chat as open; it is sent only for a positive chat id.
        if (chat > 0) s.Send(JsonConvert.SerializeObject(new { username = u.name, userId = u.id, chatId = chat, pathImage = "" }));
        _sockets.Add(s);
        return q;
    }

    /// <summary>
    /// The sprite name is what distinguishes the on and off icons of the microphone and headset
    /// buttons.
    /// </summary>
    static string Icon(string path) => Client.Find<Image>(path).sprite.name;

    /// <summary>
    /// Reads audioBytes as 4-byte floats, so 8192 bytes give 2048 samples, and a leftover of fewer
    /// than 4 bytes is dropped. Messages without audioBytes give null.
    /// </summary>
    static float[] Voice(string json) => JsonConvert.DeserializeObject<VoiceData>(json) is VoiceData v && v.audioBytes != null
        ? Enumerable.Range(0, v.audioBytes.Length / 4).Select(i => BitConverter.ToSingle(v.audioBytes, i * 4)).ToArray() : null;


    // A PNG: left half red, right half blue (top half green, bottom yellow when banner).
    static string Png(int w, int h, bool banner = false)
    {
        var t = new Texture2D(w, h);
        // Pixel i sits at x = i % w, y = i / w, with row 0 at the bottom in Unity. For w = 400,
        // columns 0–199 are red and 200–399 blue. In banner mode rows below h / 2 are yellow.
        t.SetPixels32(Enumerable.Range(0, w * h).Select(i => banner ? (i / w < h / 2 ? new Color32(200, 200, 0, 255) : new Color32(0, 200, 0, 255))
            : i % w < w / 2 ? new Color32(255, 0, 0, 255) : new Color32(0, 0, 255, 255)).ToArray());
        // A new GUID file name in the temp folder; the returned path is handed to
        // Client.AnswerDialog.
        string f = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
        File.WriteAllBytes(f, t.EncodeToPNG());
        return f;
    }

    [Fact]
    public void EmojiPickerOpensOnHoverInsertsEachCodeOnceAndCloses()
    {
        var a = User("a");
        var b = User("b");
        Befriend(a, b);
        Open(a, b.name, true);
        string btn = "Canvas/Chat/Input/Background/EmojiButton", e0 = "Canvas/Chat/Emoji/Scroll/Viewport/Content/0/Content/0";
        // Only hovering the button, without a click, opens the picker.
        Client.Run("enter " + btn);
        Assert.True(Client.Shown("Canvas/Chat/Emoji"));
        Client.Run("enter " + e0);
        Player.RunFor(0.2f);
        Assert.True(Client.Shown("Canvas/Chat/Emoji") && Client.Shown(e0 + "/Highlight"));
        // Two clicks on the same emoji insert its sprite tag exactly twice.
        Client.Run("click " + e0, "click " + e0);
        Assert.Equal("<sprite name=emoji_sprite1_0><sprite name=emoji_sprite1_0>", Client.Find<TMP_InputField>(Msg).text);
        Client.Run("exit " + e0);
        // The picker and highlight are checked 0.9 s after the pointer leaves the emoji.
        Player.RunFor(0.9f);
        Assert.False(Client.Shown("Canvas/Chat/Emoji") || Client.Shown(e0 + "/Highlight"));
        // Entering and leaving the button without reaching the picker must leave it closed.
        Client.Run("enter " + btn, "exit " + btn);
        Player.RunFor(0.2f);
        Assert.False(Client.Shown("Canvas/Chat/Emoji"));
        // The pointer leaves the window from the button, then from the picker: the raycast hits nothing.
        var nothing = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
        Client.Run("enter " + btn);
        Client.Find<DisplayEmojyPanel>(btn).OnPointerExit(nothing);
        Player.RunFor(0.2f);
        Assert.False(Client.Shown("Canvas/Chat/Emoji"));
        // Entering the chat, the button and then the emoji puts the pointer inside the open picker
        // before the empty exit event.
        Client.Run("enter Canvas/Chat", "enter " + btn, "enter " + e0);
        Player.RunFor(0.2f);
        Client.Find<EmojySystem>("Canvas/Chat/Emoji").OnPointerExit(nothing);
        Player.RunFor(0.9f);
        Assert.False(Client.Shown("Canvas/Chat/Emoji"));
        // Character codes come back as escaped code point strings, in this order.
        Assert.Equal(new[] { "\\U0001F600", "\\U0001F602", "\\U0001F44D", "\\U00002764" }, GetTextMeshProCharacterCodes.GetCharacterCodes());
    }

    [Fact]
    public void GroupOfPickedFriendsIsCreatedAndOpensWithItsMembers()
    {
        var (a, b, c) = GroupPicker();
        Assert.True(Client.Shown(Cg + "Panel") && Client.Shown(Cg + "Content"));
        // The picker lists the friends in befriending order: b in row 0, c in row 1.
        Assert.Equal(new[] { b.name, c.name }, Enumerable.Range(0, 2).Select(i => Client.Text(Picks + i + "/Username")));
        Assert.True(Client.Shown(Picks + "0/Check") && !Client.Find<Button>(Picks + "0").interactable);
        // Picks c in addition to the locked b, giving two picks, then creates the group.
        Client.Run("click " + Picks + "1", "click " + Cg + "Content/CreateButton");
        Assert.False(Client.Shown(Cg + "Content") || Client.Shown(Cg + "Content/Hint"));
        // Looks the group up from c's side; Single fails unless c has exactly one group.
        int group = Client.Post<ConversationData[]>(_server, "groups", "idUser", c.id + "").Single().idChat;
        // The member title must show a count of 3, matching the three member rows awaited below.
        Client.Until(() => Client.Shown("Canvas/Sidebar/GroupList") && MessageSender.CurrentId == group && Client.Text("Canvas/Chat/Members/Title") == "Участники - 3");
        Client.Until(() => Client.Find("Canvas/Chat/Members/Scroll/Viewport/Content").transform.childCount == 3);
        // The group's name lists its members in the order a, b, c.
        Assert.Equal($"{a.name}, {b.name}, {c.name}", Client.Find<DiscussionView>("Canvas/Sidebar/GroupList/Viewport/Content/0").FullUsername);
    }

    [Fact]
    public void GroupNeedsTwoPicksAndHideKeepsOnlyTheLockedPick()
    {
        var (a, _, c) = GroupPicker();
        // Clicking row 1 twice unchecks it again, leaving only the locked pick, so Create shows
        // the hint instead of creating.
        Client.Run("click " + Picks + "1", "click " + Picks + "1", "click " + Cg + "Content/CreateButton");
        Assert.True(Client.Shown(Cg + "Content/Hint") && Client.Shown(Cg + "Content") && !Client.Shown(Picks + "1/Check"));
        Player.RunFor(0.5f);
        // After 0.5 s the server still has no group for a.
        Assert.Empty(Client.Post<ConversationData[]>(_server, "groups", "idUser", a.id + ""));
        // Cancel clears only the unlocked pick; b's locked check survives (asserted next).
        Client.Run("click " + Picks + "1", "click " + Cg + "Content/CancelButton");
        Assert.False(Client.Shown(Cg + "Panel") || Client.Shown(Cg + "Content") || Client.Shown(Picks + "1/Check"));
        Assert.True(Client.Shown(Picks + "0/Check"));
        // Closing by the backdrop panel clears even the locked check and unlocks row 0.
        Client.Run("click Canvas/Chat/Header/CreateGroupButton", "click " + Cg + "Panel");
        Assert.False(Client.Shown(Cg + "Panel") || Client.Shown(Cg + "Content") || Client.Shown(Picks + "0/Check"));
        Assert.True(Client.Find<Button>(Picks + "0").interactable);
        // Reopened from c's chat, row 1 (c) is the locked one, so Create alone again shows the
        // hint.
        Client.Run("click " + Friends + c.name, "click Canvas/Chat/Header/CreateGroupButton", "click " + Cg + "Content/CreateButton");
        Assert.True(!Client.Find<Button>(Picks + "1").interactable && Client.Shown(Cg + "Content/Hint"));
        Client.Run("click " + Picks + "0", "click " + Cg + "Content/CreateButton");
        Assert.False(Client.Shown(Cg + "Content"));
    }

    [Fact]
    public void ProfilePictureAndBannerAreCroppedUploadedAndShownEverywhere()
    {
        var a = User("a");
        Client.Start(_server);
        Login(a);
        Client.Run("click " + Prof + "SettingsButton");
        // The file dialog's answer is set before the click that opens it.
        Client.AnswerDialog(Png(400, 300));
        Client.Run("click Canvas/Settings/Window/Card/ChangeAvatar");
        Client.Until(() => Client.Shown("Canvas/AvatarEditor"));
        var img = Client.Find<Image>("Canvas/AvatarEditor/Editor/Image");
        // The 400×300 image is laid out at twice its size, 800×600.
        Assert.Equal(new Vector2(800, 600), img.rectTransform.sizeDelta);
        string zoom = "scroll Canvas/AvatarEditor/Editor/Image 5", drag = "drag Canvas/AvatarEditor/Editor/Image 100 0";
        Client.Run(zoom, drag);
        // One scroll step of 5 gives scale 1.5; the drag moves it 100 units right.
        Assert.Equal((1.5f, 100f), (img.transform.localScale.x, img.rectTransform.anchoredPosition.x));
        // Zooming at the moved picture's centre keeps that point under the cursor.
        Client.Run(zoom);
        Assert.Equal((2f, 100f), (img.transform.localScale.x, img.rectTransform.anchoredPosition.x));
        Client.Run("click Canvas/AvatarEditor/Reset");
        Assert.Equal((1f, Vector2.zero), (img.transform.localScale.x, img.rectTransform.anchoredPosition));
        Client.Run(zoom, drag, "click Canvas/AvatarEditor/Save");
        // Saving hides the editor and clears its image sprite.
        Assert.False(Client.Shown("Canvas/AvatarEditor") || img.sprite != null);
        // The saved avatar is 100 pixels high.
        Client.Until(() => Client.Find<Image>(Prof + "Avatar").sprite.rect.height == 100);
        var t = Client.Find<Image>(Prof + "Avatar").sprite.texture;
        // Counts red pixels along row 50. Between 80 and 88 shows the crop kept the zoom and
        // offset, and the right edge must be blue.
        int red = Enumerable.Range(0, t.width).Count(x => t.GetPixel(x, 50).r > 0.5f);
        Assert.InRange(red, 80, 88);
        Assert.True(t.GetPixel(t.width - 1, 50).b > 0.5f);
        // The settings card shows the same texture object as the sidebar avatar.
        Assert.Same(t, Client.Find<Image>("Canvas/Settings/Window/Card/Avatar").sprite.texture);
        Client.AnswerDialog(Png(800, 200, true));
        Client.Run("click Canvas/Settings/Window/Card/ChangeBanner");
        Client.Until(() => Client.Shown("Canvas/BannerEditor"));
        Client.Run("click Canvas/BannerEditor/Save");
        Client.Until(() => Client.Find<Image>("Canvas/Settings/Window/Card/Banner").sprite != null);
        var banner = Client.Find<Image>("Canvas/Settings/Window/Card/Banner").sprite.rect;
        // The banner crop comes out at 414×165.
        Assert.Equal((414f, 165f), (banner.width, banner.height));
        // Waits until the server reports a banner path, then starts a new client to check that
        // both images persist.
        Client.Until(() => Client.Post<UserData>(_server, "login", "email", a.name + "@x.com", "password", "pw").path_banner != null);
        Client.Start(_server);
        Login(a);
        Client.Run("click " + Prof + "SettingsButton");
        Assert.Equal(t.width, Client.Find<Image>(Prof + "Avatar").sprite.rect.width);
        Assert.Equal(banner, Client.Find<Image>("Canvas/Settings/Window/Card/Banner").sprite.rect);
    }

    [Fact]
    public void VoiceGoesToTheOtherPlayerAndBackWhileAChatIsOpen()
    {
        var a = User("a");
        var b = User("b");
        int chat = Befriend(a, b);
        Open(a, b.name);
        var heard = Socket(b, chat);
        float[] got = null;
        // got keeps the first message on b's socket that decodes as voice.
        Client.Until(() => heard.Any(m => (got = Voice(m)) != null));
        Assert.Equal(2048, got.Length);
        Assert.InRange(got.Max(), 0.3f, 0.5001f);
        // Samples follow i % 100 / 400, from 0 up to 99 / 400 = 0.2475.
        var said = Enumerable.Range(0, 2048).Select(i => (i % 100) / 400f).ToArray();
        var bytes = new byte[said.Length * 4];
        // Copies the floats' raw bytes, the same 4-byte layout that Voice reads back.
        Buffer.BlockCopy(said, 0, bytes, 0, bytes.Length);
        // Sent from b's socket to the chat, so the client should play it.
        _sockets[0].Send(JsonConvert.SerializeObject(new { audioBytes = bytes, targetChatId = chat }));
        var speaker = Client.Find("WebConnection").GetComponent<AudioSource>();
        Client.Until(() => speaker.isPlaying);
        var played = new float[2048];
        speaker.clip.GetData(played, 0);
        // The first 2048 samples of the played clip must equal what was sent, float for float.
        Assert.Equal(said, played);
        Client.Run("click " + Prof + "Microphone");
        // Muting the microphone leaves the headset on.
        Assert.Equal(("MicrophoneOff", "HeadsetOn"), (Icon(Prof + "Microphone"), Icon(Prof + "Headset")));
        Client.Run("click " + Prof + "Microphone", "click " + Prof + "Headset");
        // After both clicks, both microphone and headset are off.
        Assert.Equal(("MicrophoneOff", "HeadsetOff"), (Icon(Prof + "Microphone"), Icon(Prof + "Headset")));
        Client.Run("click " + Prof + "Microphone");
        // Turning the microphone on while both are off turns the headset back on as well.
        Assert.Equal(("MicrophoneOn", "HeadsetOn"), (Icon(Prof + "Microphone"), Icon(Prof + "Headset")));
    }

    [Fact]
    public void VoiceIsRelayedOnlyToTheOtherSideOfTheChatAndNeverShownAsAMessage()
    {
        var a = User("a");
        var b = User("b");
        var c = User("c");
        int chat = Befriend(a, b);
        // c also chats with b, but in a separate chat.
        int other = Befriend(c, b);
        Open(a, b.name);
        var inChat = Socket(b, chat);
        var elsewhere = Socket(c, other);
        // Waits for at least three voice packets on b's socket, so sending is established.
        Client.Until(() => inChat.Count(m => Voice(m) != null) >= 3);
        Player.RunFor(0.3f);
        // The client's own outgoing voice is not played back locally.
        Assert.False(Client.Find("WebConnection").GetComponent<AudioSource>().isPlaying);
        // c's socket, open in another chat, received no audio.
        Assert.Null(elsewhere.FirstOrDefault(m => m.Contains("audioBytes")));
        // 40 bytes, i.e. 10 samples, sent from b's socket.
        _sockets[0].Send(JsonConvert.SerializeObject(new { audioBytes = new byte[40], targetChatId = chat }));
        Client.Until(() => Client.Find("WebConnection").GetComponent<AudioSource>().isPlaying);
        // Received voice adds no message rows to the chat.
        Assert.Equal(0, Client.Find("Canvas/Chat/Messages/Viewport/Content").transform.childCount);
    }

    [Fact]
    public void SettingsMaskTheEmailEscapeClosesAndTabMovesFocus()
    {
        var a = User("a");
        Client.Start(_server);
        Client.Run("type Canvas/Login/Email x", "key Tab");
        // One frame lets the Tab key move focus to the password field.
        Player.Frame();
        Assert.True(Client.Find<TMP_InputField>("Canvas/Login/Password").isFocused && !Client.Find<TMP_InputField>("Canvas/Login/Email").isFocused);
        Login(a);
        string email = a.name + "@x.com";
        Client.Run("click " + Prof + "SettingsButton");
        // The email is masked with one asterisk per character, and the toggle shows its "show"
        // label.
        Assert.Equal((new string('*', email.Length), "Показать"), (Client.Text(Acc + "Email"), Client.Text(Acc + "ShowEmail/Text")));
        Client.Run("click " + Acc + "ShowEmail");
        Assert.Equal((email, "Скрыть"), (Client.Text(Acc + "Email"), Client.Text(Acc + "ShowEmail/Text")));
        Client.Run("click " + Acc + "ShowEmail");
        Assert.Equal(new string('*', email.Length), Client.Text(Acc + "Email"));
        // Escape closes the settings window.
        Client.Run("key Escape");
        Assert.False(Client.Shown("Canvas/Settings"));
    }

    [Fact]
    public void EmailMaskFollowsTheLoggedInUserAndReopensMasked()
    {
        var a = User("a");
        var b = User("bb");
        Client.Start(_server);
        Login(a);
        // Reveals the email, closes the window and reopens it; reopening must show it masked
        // again.
        Client.Run("click " + Prof + "SettingsButton", "click " + Acc + "ShowEmail", "key Escape", "click " + Prof + "SettingsButton");
        // The name plus six characters for "@x.com": 9 + 6 = 15 asterisks.
        Assert.Equal((new string('*', a.name.Length + 6), "Показать"), (Client.Text(Acc + "Email"), Client.Text(Acc + "ShowEmail/Text")));
        Client.Run("key Escape", "rclick Canvas/Sidebar/Profile", "click Canvas/Sidebar/ProfileMenu/Logout");
        // The tag "bb" gives b a longer email (16 characters), so the mask length shows which user
        // it follows.
        Login(b);
        Client.Run("click " + Prof + "SettingsButton");
        Assert.Equal(new string('*', b.name.Length + 6), Client.Text(Acc + "Email"));
        Client.Run("click " + Acc + "ShowEmail");
        Assert.Equal(b.name + "@x.com", Client.Text(Acc + "Email"));
    }

    [Fact]
    public void LogoutResetsTheStartsPanelsAndInputs()
    {
        var a = User("a");
        Befriend(a, User("b"));
        Client.Start(_server);
        Login(a);
        // "zzz" matches no friend, so the not-found note appears.
        Client.Run("type Canvas/Sidebar/Search zzz", "click " + Prof + "SettingsButton");
        Assert.True(Client.Shown("Canvas/Sidebar/FriendNotFound") && Client.Shown("Canvas/Settings") && !Client.Shown("Canvas/Login"));
        Client.Run("click Canvas/Settings/Window/Logout");
        Assert.True(Client.Shown("Canvas/Login") && Client.Shown("Canvas/Friends"));
        Assert.False(Client.Shown("Canvas/Settings") || Client.Shown("Canvas/Sidebar/FriendNotFound") || Client.Shown("Canvas/Chat"));
        // Logout empties both the search and the login email fields.
        Assert.Equal(("", ""), (Client.Find<TMP_InputField>("Canvas/Sidebar/Search").text, Client.Find<TMP_InputField>("Canvas/Login/Email").text));
    }

    [Fact]
    public void PointerFeedbackCursorsMenusAndSmallParts()
    {
        var a = User("a");
        var b = User("b");
        Befriend(a, b);
        Client.Start(_server);
        // The frame rate is 45 while the window has focus and 5 while it does not.
        Assert.Equal(45, Application.targetFrameRate);
        Player.SetFocus(false);
        Assert.Equal(5, Application.targetFrameRate);
        Player.SetFocus(true);
        Assert.Equal(45, Application.targetFrameRate);
        var link = Client.Find<TMP_Text>("Canvas/Login/RegisterLink");
        Client.Run("enter Canvas/Login/RegisterLink");
        // Hovering the register link underlines it and changes the system cursor.
        Assert.Equal((FontStyles.Underline, 32649), (link.fontStyle, (int)GetCursor()));
        Client.Run("enter Canvas/Login/Email");
        Assert.Equal((FontStyles.Normal, 32513), (link.fontStyle, (int)GetCursor()));
        var login = Client.Find<Image>("Canvas/Login/LoginButton");
        Color rest = login.color;
        Client.Run("enter Canvas/Login/LoginButton");
        Assert.Equal(login.GetComponent<ButtonInteractive>().EnterColor, login.color);
        Client.Run("exit Canvas/Login/LoginButton");
        Assert.Equal(rest, login.color);
        // Message box width is 10 per character plus 125, so "abcd" gives 165.
        Assert.Equal(4 * 10 + 125f, MessageBox.Show("abcd", CanvasLink.Transform, Vector2.zero).GetComponent<RectTransform>().sizeDelta.x);
        var grid = Client.Find(Friends.TrimEnd('/'));
        grid.GetComponent<RectTransform>().sizeDelta = new Vector2(240, 0);
        // The friend grid's cell width follows the container width at once, without waiting a
        // frame.
        Assert.Equal(240, grid.GetComponent<GridLayoutGroup>().cellSize.x);

        Login(a);
        string tabs = "Canvas/Friends/Header/";
        var online = Client.Find<ButtonInteractive>(tabs + "Online");
        Client.Run("click " + tabs + "Online");
        // The selected tab takes its pressed image colour and the text's own colour.
        Assert.Equal((online.DownColor, online.GetComponent<TextInteractive>().Color), (online.Image.color, Client.Find<TMP_Text>(tabs + "Online/Text").color));
        Client.Run("click " + tabs + "All");
        Assert.Equal((online.ExitColor, online.GetComponent<TextInteractive>().ExitColor), (online.Image.color, Client.Find<TMP_Text>(tabs + "Online/Text").color));
        Client.Run("rclick Canvas/Sidebar/Profile");
        Assert.True(Client.Shown("Canvas/Sidebar/ProfileMenu"));
        // A left click on the profile closes the menu that a right click opened.
        Client.Run("click Canvas/Sidebar/Profile");
        Assert.False(Client.Shown("Canvas/Sidebar/ProfileMenu"));
        Client.Run("rclick Canvas/Sidebar/Profile", "click Canvas/Sidebar/ProfileMenu/Settings");
        Assert.True(Client.Shown("Canvas/Settings") && !Client.Shown("Canvas/Sidebar/ProfileMenu"));
        Client.Run("key Escape", "enter " + Prof + "SettingsButton");
        Player.RunFor(0.3f);
        var hint = Client.Find<Image>(Prof + "SettingsButton/Hint");
        // The hover hint fades in to about 0.9 alpha within 0.3 s, and out below 0.01 after exit.
        Assert.InRange(hint.color.a, 0.89f, 0.91f);
        Client.Run("exit " + Prof + "SettingsButton");
        Player.RunFor(0.3f);
        Assert.True(hint.color.a < 0.01f);

        Object.Instantiate(GameResources.Prefabs.MessagePhoto, CanvasLink.Transform);
        // One frame lets the new photo message initialise before the pointer events.
        Player.Frame();
        var copy = Client.Find<Image>("Canvas/MessagePhoto(Clone)/CopyButton");
        Client.Run("enter Canvas/MessagePhoto(Clone)");
        Player.RunFor(0.3f);
        Assert.True(copy.gameObject.activeSelf && copy.color.a > 0.99f);
        Client.Run("exit Canvas/MessagePhoto(Clone)");
        Player.RunFor(0.3f);
        Assert.True(copy.color.a < 0.01f);

        Client.Run("click " + Friends + b.name);
        Client.Until(() => Client.Shown("Canvas/Chat"));
        var content = Client.Find<RectTransform>("Canvas/Chat/Messages/Viewport/Content");
        // Makes the message content much taller than its viewport, so a drag could scroll it.
        content.sizeDelta = new Vector2(content.sizeDelta.x, 3000);
        Vector2 at = content.anchoredPosition;
        Client.Run("drag Canvas/Chat/Messages 0 300");
        // The drag leaves the content where it was.
        Assert.Equal(at, content.anchoredPosition);
    }
}
