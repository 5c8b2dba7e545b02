/*
 * Sends requests through Client and checks the status each failure path answers, a ping on a live
 * session, and that every Crypto pair gives back its input.
 */
using Xunit;

namespace Server.Tests;

[Collection("Server")]
public class ProtocolTests
{
    [Fact]
    public void ErrorPaths_AnswerTheirCodes()
    {
        // A body that is not encrypted still gets an encrypted reply, because SendRaw decrypts
        // whatever comes back.
        Assert.Equal(800, Client.SendRaw("not an encrypted body").Status());
        Assert.Equal(404, Client.Send(new { cmd = 999, uuid = "x" }).Status());
        // cmd 0 is a ping. An empty uuid and an unknown session answer different codes.
        Assert.Equal(501, Client.Send(new { cmd = 0, uuid = "" }).Status());
        Assert.Equal(502, Client.Send(new { cmd = 0, uuid = "no-such-session" }).Status());
        // DeckChange without deck_unit fails inside the service: an unknown error.
        Assert.Equal(-1, Client.Send(new { cmd = 201, uuid = "x", deck_id = 1 }).Status());
    }

    [Fact]
    public void Ping_LiveSession_Answers200()
    {
        Assert.Equal(200, Client.Send(new { cmd = 0, uuid = Client.NewSession() }).Status());
    }

    [Fact]
    public void CryptoPairs_RoundTrip()
    {
        var crypto = Client.crypto;
        // 300 copies with Hangul give a long input with multibyte characters.
        string text = string.Concat(Enumerable.Repeat("{\"cmd\":101,\"mail\":\"한글 text\"}", 300));
        Assert.Equal(text, crypto.Decrypt(crypto.Encrypt(text)));
        Assert.Equal(text, crypto.Decrypto(crypto.Encrypto(text)));
        Assert.Equal(text, crypto.DecryptSchema(crypto.EncryptSchema(text)));
        Assert.Equal(text, crypto.Decompress(crypto.Compress(text)));
    }
}
