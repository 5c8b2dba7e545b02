/*
 * Checks SessionScheduler.Process and the Statics redis wrapper. The idle test backdates one
 * session's end_login in the UserInfo hash. One pass of Process then drops that session alone,
 * while a fresh session and a later login keep working.
 */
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
        string uuid = (string)Client.Login()["uuid"];
        string idle = (string)Client.Send(new { cmd = 101, uuid })["session"];
        string fresh = Client.NewSession();
        // LoginUsers maps a session to its user id, which keys the user's end_login.
        string userId = Statics.redis.GetHash(idle, "LoginUsers");
        // Ten minutes in the past is old enough for Process to drop the session.
        Statics.redis.SetHash("end_login", DateTime.Now.AddMinutes(-10).ToString(), "UserInfo", userId);

        new SessionScheduler().Process();

        Assert.Equal(502, Client.Send(new { cmd = 0, uuid = idle }).Status());
        Assert.Equal(200, Client.Send(new { cmd = 0, uuid = fresh }).Status());
        string again = (string)Client.Send(new { cmd = 101, uuid })["session"];
        Assert.Equal(200, Client.Send(new { cmd = 0, uuid = again }).Status());
    }

    [Fact]
    public void Redis_LocalModeAnswersAsTheServerDoes()
    {
        Assert.Null(Statics.redis.GetString("no-such-key"));
        Statics.redis.SetZ("a", 1, "rank-test");
        Statics.redis.SetZ("b", 3, "rank-test");
        // Setting a again replaces its score, so the order, highest first, is b at 3 below a at 5.
        Statics.redis.SetZ("a", 5, "rank-test");
        Assert.Equal(new[] { "b", "a" }, Statics.redis.GetZ(10, "rank-test").Select(n => n.value));
        Statics.redis.RemoveKey("rank-test");
    }

    [Fact]
    public void Process_RunsWithNobodyLoggedIn()
    {
        // With no LoginUsers key at all, Process must still finish without throwing.
        Statics.redis.RemoveKey("LoginUsers");
        new SessionScheduler().Process();
    }
}
