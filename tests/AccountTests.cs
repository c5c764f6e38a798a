/*
 * Exercises the account screens end to end. Each test makes users on the shared ChatServer over
 * HTTP, starts the client, and drives it with scripted Client commands (type, click, enter)
 * addressed by scene paths. It then checks both the text shown in the UI and the server's own
 * state. Server calls such as login, addFriend and applyFriend set up or verify state outside the
 * UI, and LastCode reads the code the server issued for an email so the test can type it. Refusal
 * cases compare the exact Russian error strings and check that the next step never opens.
 */
using System.IO;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// Classes in the same xUnit collection run one after another, never in parallel, which these tests
/// rely on because they drive the static Client and PlayerPrefs.
/// </summary>
[Collection("scene")]
public class AccountTests
{
    readonly ChatServer _server;

    public AccountTests(ServerFixture fixture) => _server = fixture.Server;

    /// <summary>
    /// Looks the id up by logging in through the server's HTTP endpoint, so it needs no UI. The
    /// tuple is what Client.NewUser returns.
    /// </summary>
    int Id((string name, string email, string password) u) =>
        Client.Post<UserData>(_server, "login", "email", u.email, "password", u.password).id_user;

    /// <summary>
    /// Waiting for any non-empty error first lets the request finish before the exact text is
    /// compared. The expected text means a wrong email or password, and the login panel must stay
    /// up.
    /// </summary>
    static void LoginRefused(string email, string password)
    {
        Client.Run("type Canvas/Login/Email " + email, "type Canvas/Login/Password " + password, "click Canvas/Login/LoginButton");
        Client.Until(() => Client.Text("Canvas/Login/Error") != "");
        Assert.Equal("Неверная почта или пароль", Client.Text("Canvas/Login/Error"));
        Assert.True(Client.Shown("Canvas/Login"));
    }

    [Fact]
    public void StartLogsInWithSavedCredentials()
    {
        var user = Client.NewUser(_server);
        // A fresh temp file for PlayerPrefs holds only these two keys, which Client.Start then
        // hands to the client to log in without typing.
        string prefs = Path.GetTempFileName();
        PlayerPrefs.FilePath = prefs;
        PlayerPrefs.SetString("email", user.email);
        PlayerPrefs.SetString("password", user.password);
        PlayerPrefs.Save();
        Client.Start(_server, prefs);
        // The login panel hiding on its own is the sign that the saved credentials were used.
        Client.Until(() => !Client.Shown("Canvas/Login"));
        Assert.Equal(user.name, Client.Text("Canvas/Sidebar/Profile/Username"));
    }

    [Fact]
    public void LoginFillsViewsConnectsListsAndWiresEmoji()
    {
        var (me, friend, asker) = (Client.NewUser(_server), Client.NewUser(_server), Client.NewUser(_server));
        // me and friend become friends (a request, then an accept), while asker only sends a
        // request to me, so asker is the single entry, at index 0, under Friends/Requests.
        Client.Post(_server, "addFriend", "id_user", Id(me).ToString(), "friend", friend.name);
        Client.Post(_server, "applyFriend", "id_user", Id(friend).ToString(), "friend", me.name);
        Client.Post(_server, "addFriend", "id_user", Id(asker).ToString(), "friend", me.name);
        Client.Start(_server);
        Client.Login(me.email, me.password);

        Assert.Equal(me.email, PlayerPrefs.GetString("email"));
        Assert.Equal(me.password, PlayerPrefs.GetString("password"));
        Assert.Equal(me.name, Client.Text("Canvas/Sidebar/Profile/Username"));
        Assert.Equal(me.name, Client.Text("Canvas/Settings/Window/Card/Username"));
        Assert.Equal(me.email, Client.Text("Canvas/Settings/Window/Account/Email"));
        // The friend's list reports me Online only once the client has connected after login.
        Assert.Equal("Online", Client.Post<ConversationData[]>(_server, "friends", "id_user", Id(friend).ToString())[0].status);
        Assert.NotNull(Client.Find("Canvas/Sidebar/FriendList/Viewport/Content/" + friend.name));
        Assert.Equal(asker.name, Client.Text("Canvas/Friends/Requests/Scroll/Viewport/Content/0/Username"));

        // The spinner fades over the canvas, then returns to the hidden login panel.
        Assert.NotNull(Client.Find("Canvas/Loading"));
        Player.RunFor(1.2f);
        Assert.Equal(1f, Client.Find<UnityEngine.UI.Image>("Canvas/Login/Loading").color.a);

        // Opens the chat with the friend, hovers the emoji button so the emoji panel opens, and
        // picks emoji 1 of group 0; the field then holds its TextMeshPro sprite tag.
        Client.Run("click Canvas/Sidebar/FriendList/Viewport/Content/" + friend.name, "enter Canvas/Chat/Input/Background/EmojiButton",
            "click Canvas/Chat/Emoji/Scroll/Viewport/Content/0/Content/1");
        Assert.Equal("<sprite name=emoji_sprite1_1>", Client.Find<TMP_InputField>("Canvas/Chat/Input/Background/MessageInput").text);
    }

    [Fact]
    public void RegisterMailsCodeCreatesAccountAndLogsIn()
    {
        // Eight hex digits of a new GUID keep the name and email unused on a server that other
        // tests and earlier runs have already filled.
        string name = "reg" + System.Guid.NewGuid().ToString("N").Substring(0, 8), email = name + "@example.com";
        Client.Start(_server);
        Client.Run("click Canvas/Login/RegisterLink", "type Canvas/Register/Email " + email, "type Canvas/Register/Username " + name,
            "type Canvas/Register/Password pw", "click Canvas/Register/ContinueButton");
        Client.Until(() => Client.Shown("Canvas/Register/VerifyCode"));
        // Before the code is typed, the client already holds the same code the server issued.
        Assert.Equal(_server.LastCode(email), Client.Find<RegisterUser>("Canvas/Register").verifyCode);

        Client.Run("type Canvas/Register/VerifyCode/Code " + _server.LastCode(email), "click Canvas/Register/VerifyCode/ConfirmButton");
        Client.Until(() => !Client.Shown("Canvas/Register"));
        Assert.Equal(name, Client.Text("Canvas/Sidebar/Profile/Username"));
        Assert.Equal(email, Client.Text("Canvas/Settings/Window/Account/Email"));
        Assert.Equal(email, PlayerPrefs.GetString("email"));
        Assert.Equal("pw", PlayerPrefs.GetString("password"));
        // A non-zero id means the account exists with password pw; a refused login gives 0, as the
        // refusal test checks.
        Assert.NotEqual(0, Client.Post<UserData>(_server, "login", "email", email, "password", "pw").id_user);
    }

    [Fact]
    public void ForgotPasswordResetsAndOnlyTheNewPasswordLogsIn()
    {
        var user = Client.NewUser(_server);
        Client.Start(_server);
        // An email typed on the login panel is carried into the forgot-password form.
        Client.Run("type Canvas/Login/Email " + user.email, "click Canvas/Login/ForgotLink");
        Assert.Equal(user.email, Client.Find<TMP_InputField>("Canvas/ForgotPassword/Mail/Input").text);

        Client.Run("click Canvas/ForgotPassword/Mail/Button");
        Client.Until(() => Client.Shown("Canvas/ForgotPassword/VerifyCode"));
        Assert.False(Client.Shown("Canvas/ForgotPassword/Mail"));
        Client.Run("type Canvas/ForgotPassword/VerifyCode/Input " + _server.LastCode(user.email), "click Canvas/ForgotPassword/VerifyCode/Button");
        Assert.True(Client.Shown("Canvas/ForgotPassword/ResetPassword"));
        Client.Run("type Canvas/ForgotPassword/ResetPassword/Input new-pw", "click Canvas/ForgotPassword/ResetPassword/Button");
        Client.Until(() => !Client.Shown("Canvas/ForgotPassword"));

        // After the reset, the old password is refused and only new-pw logs in.
        LoginRefused(user.email, user.password);
        Client.Login(user.email, "new-pw");
        Assert.Equal(user.name, Client.Text("Canvas/Sidebar/Profile/Username"));
    }

    [Fact]
    public void WrongPasswordShowsServerTextAndChangesNothing()
    {
        var user = Client.NewUser(_server);
        Client.Start(_server);
        LoginRefused(user.email, "wrong");
        // Half a second gives any late response time to change the view, so the empty name, empty
        // friend list, hidden spinner and unsaved password are final.
        Player.RunFor(0.5f);
        Assert.Equal("", Client.Text("Canvas/Sidebar/Profile/Username"));
        Assert.Equal(0, Client.Find("Canvas/Sidebar/FriendList/Viewport/Content").transform.childCount);
        Assert.False(Client.Find("Canvas/Login/Loading").activeSelf);
        Assert.False(PlayerPrefs.HasKey("password"));
    }

    [Fact]
    public void RegisterRefusesTakenNameOrEmailAndEmptyOrWrongCode()
    {
        var user = Client.NewUser(_server);
        string name = "new" + System.Guid.NewGuid().ToString("N").Substring(0, 8), email = name + "@example.com";
        Client.Start(_server);
        // The password is typed once and stays in its field across every attempt below.
        Client.Run("click Canvas/Login/RegisterLink", "type Canvas/Register/Password pw");
        // Each pair mixes one value already taken by user with one fresh value, so each attempt
        // shows exactly one server reason and never reaches the code step.
        foreach (var (n, e, reason) in new[] { (user.name, email, "Это имя пользователя уже занято"), (name, user.email, "Эта почта уже зарегистрирована") })
        {
            Client.Run("type Canvas/Register/Email " + e, "type Canvas/Register/Username " + n, "click Canvas/Register/ContinueButton");
            Client.Until(() => Client.Text("Canvas/Register/Error") == reason);
            Assert.False(Client.Shown("Canvas/Register/VerifyCode"));
        }

        // Only the email is retyped. The username field still holds the fresh name from the second
        // attempt, so this pair, fresh name plus fresh email, passes.
        Client.Run("type Canvas/Register/Email " + email, "click Canvas/Register/ContinueButton");
        Client.Until(() => Client.Shown("Canvas/Register/VerifyCode"));
        // The two bad codes are an empty field and the right code with "1" appended.
        foreach (var (code, reason) in new[] { ("", "Пустое поле"), (_server.LastCode(email) + "1", "Неверный код") })
        {
            Client.Run("type Canvas/Register/VerifyCode/Code " + code, "click Canvas/Register/VerifyCode/ConfirmButton");
            Player.RunFor(0.3f);
            Assert.Equal(reason, Client.Text("Canvas/Register/Error"));
            Assert.True(Client.Shown("Canvas/Register"));
        }
        // Id 0 shows that neither bad code created the account.
        Assert.Equal(0, Client.Post<UserData>(_server, "login", "email", email, "password", "pw").id_user);
    }

    [Fact]
    public void ForgotPasswordRefusesEmptyOrUnknownEmailAndWrongCode()
    {
        var user = Client.NewUser(_server);
        Client.Start(_server);
        Client.Run("click Canvas/Login/ForgotLink");
        // The two bad inputs are an empty field and an address that cannot exist, made by
        // prefixing "nobody-" to a real one.
        foreach (var (email, reason) in new[] { ("", "Пустое поле"), ("nobody-" + user.email, "Пользователя с такой электронной почтой нет") })
        {
            Client.Run("type Canvas/ForgotPassword/Mail/Input " + email, "click Canvas/ForgotPassword/Mail/Button");
            Client.Until(() => Client.Text("Canvas/ForgotPassword/Error") == reason);
            Assert.False(Client.Shown("Canvas/ForgotPassword/VerifyCode"));
        }

        Client.Run("type Canvas/ForgotPassword/Mail/Input " + user.email, "click Canvas/ForgotPassword/Mail/Button");
        Client.Until(() => Client.Shown("Canvas/ForgotPassword/VerifyCode"));
        // The issued code with "1" appended must be refused without opening the reset step.
        Client.Run("type Canvas/ForgotPassword/VerifyCode/Input " + _server.LastCode(user.email) + "1", "click Canvas/ForgotPassword/VerifyCode/Button");
        Assert.Equal("Неверный код", Client.Text("Canvas/ForgotPassword/Error"));
        Assert.False(Client.Shown("Canvas/ForgotPassword/ResetPassword"));
    }
}
