/*
 * Drives friend requests, user search and the friend and group lists through the built client
 * scene, checking both the UI and the server's own answers. Each test registers its users straight
 * on the shared server under a prefix unique to the test instance, then logs one of them in
 * through a fresh scene. A second user's client is played by a raw WebSocket, which registers its
 * user as online and records what the server relays. `Poll` waits on server state without running
 * frames, while `Client.Until` runs frames until the UI catches up.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using WebSocketSharp;
using Xunit;

[Collection("scene")]
public class FriendTests : IDisposable
{
    const string Results = "Canvas/Friends/Search/Results", Rows = "Canvas/Friends/Requests/Scroll/Viewport/Content",
        FriendRows = "Canvas/Sidebar/FriendList/Viewport/Content";
    readonly ChatServer _server;
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own prefix. Names built
    /// from it never clash on the one server the tests share, and a search by the prefix finds only
    /// this test's users.
    /// </summary>
    readonly string _prefix = "f" + Guid.NewGuid().ToString("N").Substring(0, 7);
    /// <summary>
    /// There is at most one such socket per test; `Online` sets it and `Dispose` closes it, and the
    /// `?.` covers tests that never open one.
    /// </summary>
    WebSocket _socket;
    /// <summary>
    /// Concurrent because `OnMessage` runs on the socket's own thread while the test thread reads
    /// the queue.
    /// </summary>
    readonly ConcurrentQueue<string> _received = new ConcurrentQueue<string>();

    public FriendTests(ServerFixture fixture) => _server = fixture.Server;

    public void Dispose() => _socket?.Close();

    (int id, string name) User(string tag)
    {
        // Login below rebuilds the email as name + "@x.com" with password "pw", so those values
        // must match the ones registered here.
        string name = _prefix + tag;
        return (Client.Post<UserData>(_server, "register", "email", name + "@x.com", "username", name, "password", "pw").id_user, name);
    }

    void Login((int id, string name) u)
    {
        // Builds a fresh scene before logging in, so any UI state left from earlier in the test is
        // dropped.
        Client.Start(_server);
        Client.Login(u.name + "@x.com", "pw");
    }

    // The other user's open socket, as its client registers it.
    void Online((int id, string name) u)
    {
        _socket = new WebSocket(_server.SocketUrl);
        _socket.OnMessage += (s, e) => _received.Enqueue(e.Data);
        _socket.Connect();
        // This first message names the user whose socket this is; the online checks in the tests
        // depend on it.
        _socket.Send(JsonConvert.SerializeObject(new { username = u.name, userId = u.id }));
    }

    ConversationData[] Befriend((int id, string name) from, (int id, string name) to)
    {
        // `from` sends the request and `to` applies it, so both sides end up friends; the returned
        // conversations give the new chat ids.
        Client.Post(_server, "addFriend", "id_user", from.id.ToString(), "friend", to.name);
        return Client.Post<ConversationData[]>(_server, "applyFriend", "id_user", to.id.ToString(), "friend", from.name);
    }

    // to accepts from's request on the server, and to's client tells from over the socket.
    void Accept((int id, string name) to, (int id, string name) from)
    {
        // `Single` picks the conversation named after the accepting user, and it throws unless
        // exactly one matches. Its `nameToSend` is then pointed at the requester, so the server
        // relays it to that user.
        var own = Client.Post<ConversationData[]>(_server, "applyFriend", "id_user", to.id.ToString(), "friend", from.name).Single(x => x.name == to.name);
        own.nameToSend = from.name;
        _socket.Send(JsonConvert.SerializeObject(own));
    }

    /// <summary>
    /// Only spins on the test thread without running frames, so it suits server-side state and not
    /// UI changes. It fails after 5 seconds.
    /// </summary>
    static void Poll(Func<bool> done) => Assert.True(System.Threading.SpinWait.SpinUntil(done, 5000));

    /// <summary>
    /// The tests look for "Online" or "no requests" in the raw body.
    /// </summary>
    string Requests(int id) => Client.Post(_server, "requests", "id_user", id.ToString());

    [Fact]
    public void SearchListsUserAndAddSendsRequest()
    {
        var a = User("a");
        var b = User("b");
        Login(a);
        Client.Run("click Canvas/Friends/Header/AddFriend", "type Canvas/Friends/Search/Input " + b.name);
        Client.Until(() => Client.Count(Results) == 1);
        Assert.Equal(b.name, Client.Text(Results + "/0/Username"));
        Assert.Equal("", Client.Text(Results + "/0/Status"));
        // The avatar image must carry a sprite 64 pixels wide.
        Assert.Equal(64, Client.Find<UnityEngine.UI.Image>(Results + "/0/Avatar").sprite.rect.width);
        Client.Run("click " + Results + "/0/AddButton");
        Client.Until(() => Client.Find("Canvas/Friends/Search/MessageBox(Clone)") != null);
        Assert.Equal("Заявка отправлена успешно", Client.Text("Canvas/Friends/Search/MessageBox(Clone)/Text"));
        // After the click, the server lists exactly one request for b: an incoming one from a.
        var request = JsonConvert.DeserializeObject<FriendRequestData[]>(Requests(b.id)).Single();
        Assert.Equal((a.name, "incoming"), (request.Username, request.Type));
    }

    [Fact]
    public void SearchTellsFriendPendingAndNotFound()
    {
        var a = User("a");
        var b = User("b");
        var c = User("c");
        User("d");
        // b ends up a friend of a, c has a pending request to a, and d has no link to a. Searching
        // by the prefix matches all four users, but only three results come back, so the searcher
        // is left out.
        Befriend(b, a);
        Client.Post(_server, "addFriend", "id_user", c.id.ToString(), "friend", a.name);
        Login(a);
        Client.Run("click Canvas/Friends/Header/AddFriend", "type Canvas/Friends/Search/Input " + _prefix);
        Client.Until(() => Client.Count(Results) == 3);
        // Results come in the order b, c, d: friend, pending, then an empty status for an
        // unrelated user.
        Assert.Equal(new[] { "Этот пользователь уже Вам друг", "Этот пользователь находится во вкладке 'Ожидание'", "" },
            Enumerable.Range(0, 3).Select(i => Client.Text(Results + "/" + i + "/Status")));
        Client.Run("type Canvas/Friends/Search/Input " + a.name, "wait 0.1");
        Assert.Equal(0, Client.Count(Results));
        // Waiting 1.1 seconds before typing the prefix again brings back three results.
        Client.Run("wait 1.1", "type Canvas/Friends/Search/Input " + _prefix);
        Client.Until(() => Client.Count(Results) == 3);
        // Clearing the input empties the list.
        Client.Run("type Canvas/Friends/Search/Input ", "wait 0.1");
        Assert.Equal(0, Client.Count(Results));
        // A name that matches no one, sent with the search button, shows the not-found label and
        // no rows.
        Client.Run("type Canvas/Friends/Search/Input zz" + _prefix, "click Canvas/Friends/Search/SearchButton");
        Client.Until(() => Client.Find("Canvas/Friends/Search/UserNotFound").activeSelf);
        Assert.Equal("Пользователь не найден", Client.Text("Canvas/Friends/Search/UserNotFound"));
        Assert.Equal(0, Client.Count(Results));
        // Typed on within the throttle: the text typed last is searched once it ends.
        Client.Run("wait 1.1", "type Canvas/Friends/Search/Input zz", "type Canvas/Friends/Search/Input " + c.name);
        Client.Until(() => Client.Count(Results) == 1 && !Client.Find("Canvas/Friends/Search/UserNotFound").activeSelf);
        Assert.Equal(c.name, Client.Text(Results + "/0/Username"));
    }

    [Fact]
    public void AcceptingRequestAddsChatOnBothSides()
    {
        var a = User("a");
        var b = User("b");
        // b is online before a's scene starts, so the request row can show b's online state.
        Online(b);
        Login(a);
        Assert.True(Client.Find("Canvas/Friends/Requests/NoRequests").activeSelf);
        Client.Post(_server, "addFriend", "id_user", b.id.ToString(), "friend", a.name);
        // The request listing for a only reports "Online" once the server has registered b's
        // socket.
        Poll(() => Requests(a.id).Contains("Online"));
        Client.Run("click Canvas/Friends/Header/Pending");
        Client.Until(() => Client.Count(Rows) == 1);
        Assert.False(Client.Find("Canvas/Friends/Requests/NoRequests").activeSelf);
        var row = Client.Find<WaitingUsersView>(Rows + "/0");
        Assert.Equal((b.name, "Входящий запрос дружбы"), (row.Username.text, row.Status.text));
        // Green marks the sender as online.
        Assert.Equal(Color.green, row.StateStatus.color);
        Client.Run("click " + Rows + "/0/ApplyFriend");
        // Accepting must remove the row, add b to a's friend list and push a message to b's
        // socket. Waiting for all three keeps the `Single` below from racing.
        Client.Until(() => Client.Count(Rows) == 0 && Client.Count(FriendRows) == 1 && !_received.IsEmpty);
        Assert.Equal(b.name, Client.Find<DiscussionView>(FriendRows + "/0").FullUsername);
        var relayed = JsonConvert.DeserializeObject<ConversationData>(_received.Single());
        // The relayed conversation names a, and its `nameToSend` is set to "APPLYFRIEND".
        Assert.Equal((a.name, "APPLYFRIEND"), (relayed.name, relayed.nameToSend));
        Assert.Equal(a.name, Client.Post<ConversationData[]>(_server, "friends", "id_user", b.id.ToString()).Single().name);
        Assert.Contains("no requests", Requests(a.id), StringComparison.Ordinal);
    }

    [Fact]
    public void SenderSeesAcceptanceAndDecliningRemovesRequest()
    {
        var a = User("a");
        var b = User("b");
        var c = User("c");
        var d = User("d");
        Client.Post(_server, "addFriend", "id_user", a.id.ToString(), "friend", b.name);
        Client.Post(_server, "addFriend", "id_user", c.id.ToString(), "friend", a.name);
        Online(b);
        Login(a);
        // At login the client lists a's outgoing request first at row 0, with its accept button
        // hidden, and c's incoming request at row 1.
        Assert.Equal(2, Client.Count(Rows));
        Assert.Equal("Исходящий запрос дружбы", Client.Text(Rows + "/0/Status"));
        Assert.False(Client.Find(Rows + "/0/ApplyFriend").activeSelf);
        Assert.True(Client.Find(Rows + "/1/ApplyFriend").activeSelf);

        Accept(b, a);
        // The accept arrives only over the socket. a's client must turn b's row into a friend,
        // leaving c's request, and show the acceptance message.
        Client.Until(() => Client.Count(FriendRows) == 1 && Client.Count(Rows) == 1);
        Assert.Equal($"Пользователь {b.name} принял вашу заявку в друзья", Client.Text("Canvas/MessageBox(Clone)/Text"));
        Assert.Equal(c.name, Client.Text(Rows + "/0/Username"));
        Client.Post(_server, "addFriend", "id_user", d.id.ToString(), "friend", a.name);
        // d's new request shows only after the Pending tab reloads the list.
        Client.Run("click Canvas/Friends/Header/Pending");
        Client.Until(() => Client.Count(Rows) == 2);

        // Each Cancel removes row 0 and the next request moves up, so two clicks on the same path
        // decline both.
        Client.Run("click " + Rows + "/0/Cancel", "click " + Rows + "/0/Cancel");
        Client.Until(() => Client.Count(Rows) == 0 && Requests(a.id).Contains("no requests"));
        Client.Run("click Canvas/Friends/Header/Pending");
        Client.Until(() => Client.Find("Canvas/Friends/Requests/NoRequests").activeSelf);
        Client.Until(() => Client.Find("Canvas/MessageBox(Clone)") == null);
    }

    [Fact]
    public void FriendsAndGroupsButtonsRefreshListsAndRowsSetPanels()
    {
        var a = User("a");
        // a logs in before b, c and d exist, so only the Friends button's refresh can bring them
        // into the list.
        Login(a);
        var b = User("b");
        var c = User("c");
        var d = User("d");
        Online(d);
        Client.Post(_server, "addFriend", "id_user", a.id.ToString(), "friend", d.name);
        // Each `[0].idChat` is the chat that `Befriend` created; the group below is built from
        // these two chats.
        int chatB = Befriend(b, a)[0].idChat, chatC = Befriend(c, a)[0].idChat;
        Client.Post(_server, "createGroup", "fk_chats", JsonConvert.SerializeObject(new[] { new { id = chatB, username = b.name }, new { id = chatC, username = c.name } }),
            "userCreator", a.id.ToString(), "username", a.name);
        Client.Run("click Canvas/Sidebar/FriendsButton");
        Client.Until(() => Client.Count(FriendRows) == 2);
        // c, befriended second, sits at index 1.
        Assert.Equal(c.name, Client.Find<DiscussionView>(FriendRows + "/1").FullUsername);
        // d is added over the socket without a refresh, giving the third row.
        Accept(d, a);
        Client.Until(() => Client.Count(FriendRows) == 3);
        Client.Run("click Canvas/Sidebar/GroupsButton");
        Client.Until(() => Client.Count("Canvas/Sidebar/GroupList/Viewport/Content") == 1);
        Client.Run("click Canvas/Sidebar/GroupList/Viewport/Content/0");
        Client.Until(() => Client.Find("Canvas/Chat/Members").activeSelf);
        Assert.False(Client.Find("Canvas/Chat/Profile").activeSelf);
        // Row 2 is d, accepted last; a friend row opens the profile panel, while a group row opens
        // members.
        Client.Run("click Canvas/Sidebar/FriendsButton", "click " + FriendRows + "/2");
        Client.Until(() => Client.Find("Canvas/Chat/Profile").activeSelf);
        Assert.False(Client.Find("Canvas/Chat/Members").activeSelf);
        Assert.Equal(d.name, Client.Text("Canvas/Chat/Profile/Card/Username"));
        Client.Run("rclick Canvas/Sidebar/Profile", "click Canvas/Sidebar/ProfileMenu/Logout");
        // Logs in on the same scene after logout. d is in no group, so the group list must come
        // back empty.
        Client.Login(d.name + "@x.com", "pw");
        Client.Run("click Canvas/Sidebar/GroupsButton");
        Client.Until(() => Client.Count("Canvas/Sidebar/GroupList/Viewport/Content") == 0);
    }

    [Fact]
    public void OnlineFilterAndFriendSearch()
    {
        var a = User("a");
        var b = User("b");
        var c = User("c");
        Befriend(b, a);
        Befriend(c, a);
        Online(b);
        // b's online state must reach the server before a's scene loads its friends.
        Poll(() => Client.Post(_server, "friends", "id_user", a.id.ToString()).Contains("Online"));
        Login(a);
        // Rows 0 and 1 are b and c, in the order they were befriended.
        bool[] Visible() => Enumerable.Range(0, 2).Select(i => Client.Find(FriendRows + "/" + i).activeSelf).ToArray();
        Client.Run("click Canvas/Friends/Header/Online");
        Assert.Equal(new[] { true, false }, Visible());
        Client.Run("click Canvas/Friends/Header/All");
        Assert.Equal(new[] { true, true }, Visible());
        // The upper-case name still matches c, so the sidebar search ignores case.
        Client.Run("type Canvas/Sidebar/Search " + c.name.ToUpperInvariant());
        Assert.Equal(new[] { false, true }, Visible());
        Client.Run("type Canvas/Sidebar/Search zz");
        Assert.Equal(new[] { false, false }, Visible());
        Assert.True(Client.Find("Canvas/Sidebar/FriendNotFound").activeSelf);
        // The Friends button clears the search filter and the not-found label.
        Client.Run("click Canvas/Sidebar/FriendsButton");
        Assert.Equal(new[] { true, true }, Visible());
        Assert.False(Client.Find("Canvas/Sidebar/FriendNotFound").activeSelf);
    }
}
