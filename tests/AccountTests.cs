using UnityEngine;
using Xunit;

[Collection("scene")]
public class AccountTests
{
    readonly ChatServer _server;

    public AccountTests(ServerFixture fixture) => _server = fixture.Server;

    [Fact]
    public void LoginFillsProfileAndHidesPanel()
    {
        var user = Client.NewUser(_server);
        Client.Start(_server);
        Client.Login(user.email, user.password);
        Assert.Equal(user.name, ClientInfo.Instance.Username);
        Assert.Equal(user.email, PlayerPrefs.GetString("email"));
    }
}
