using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Server.HTML;
using Xunit;

namespace Server.Tests;

public class SpinTests
{
    [Fact]
    public async Task Random_EchoesTheTextEncoded()
    {
        var context = new DefaultHttpContext();
        context.Request.Form = new FormCollection(new() { ["selectedText"] = new StringValues("<b>Tom & Jerry</b>") });
        var body = new MemoryStream();
        context.Response.Body = body;

        await Spin.Random(context);

        Assert.Equal("The roulette landed on: &lt;b&gt;Tom &amp; Jerry&lt;/b&gt;!", global::System.Text.Encoding.UTF8.GetString(body.ToArray()));
    }
}
