using Server.Scheduler;
using Server.System;
using Xunit;

namespace Server.Tests;

[Collection("Server")]
public class SessionTests
{
    [Fact]
    public void Process_DropsIdleSessionsOnly()
    {
        string mail = Guid.NewGuid() + "@test";
        string idle = (string)Client.Login(mail)["session"];
        string fresh = Client.NewSession();
        string userId = Statics.redis.GetHash(idle, "LoginUsers");
        Statics.redis.SetHash("end_login", DateTime.Now.AddMinutes(-10).ToString(), "UserInfo", userId);

        new SessionScheduler().Process();

        Assert.Equal(502, Client.Send(new { cmd = 0, uuid = idle }).Status());
        Assert.Equal(200, Client.Send(new { cmd = 0, uuid = fresh }).Status());
        string again = (string)Client.Login(mail)["session"];
        Assert.Equal(200, Client.Send(new { cmd = 0, uuid = again }).Status());
    }

    [Fact]
    public void Process_RunsWithNobodyLoggedIn()
    {
        Statics.redis.RemoveKey("LoginUsers");
        new SessionScheduler().Process();
    }
}
