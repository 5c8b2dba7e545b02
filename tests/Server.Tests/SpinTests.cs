/*
 * Tests the Spin pages. Random, called directly, must HTML-encode the posted selectedText in its
 * reply. The full page is served on a local port and driven in headless Chromium through
 * ChromeDriver.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Support.UI;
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

        // &, < and > come back encoded, so the posted text shows as text, not as tags.
        Assert.Equal("The roulette landed on: &lt;b&gt;Tom &amp; Jerry&lt;/b&gt;!", global::System.Text.Encoding.UTF8.GetString(body.ToArray()));
    }

    /// <summary>
    /// The page in Debian's headless Chromium, served on the routes Program.Main maps.
    /// </summary>
    [Fact]
    public async Task Page_SpinsAfterAnEmptyTryAndPostsTheResult()
    {
        await using var app = WebApplication.Create();
        app.MapGet("/spin", Spin.Main);
        app.MapPost("/spin/random", Spin.Random);
        // Port 0 lets the system pick a free port. app.Urls holds the address actually bound once
        // the app has started.
        app.Urls.Add("http://127.0.0.1:0");
        await app.StartAsync();

        var options = new ChromeOptions { BinaryLocation = "/usr/bin/chromium" };
        options.AddArguments("--headless", "--no-sandbox", "--disable-gpu", "--disable-background-networking", "--disable-component-update", "--no-first-run");
        using var driver = new ChromeDriver(ChromeDriverService.CreateDefaultService("/usr/bin", "chromedriver"), options);
        driver.Navigate().GoToUrl(app.Urls.First() + "/spin");
        driver.FindElement(By.Id("inputNumber")).SendKeys("2");
        driver.FindElement(By.CssSelector("#configForm button")).Click();

        driver.FindElement(By.Id("roulette")).Click();
        // Spinning with an empty field raises an alert, which must be accepted before the page
        // goes on.
        driver.SwitchTo().Alert().Accept();
        driver.FindElement(By.Id("text1")).SendKeys("Tom");
        driver.FindElement(By.Id("roulette")).Click();

        // The page posts to /spin/random, so the URL changing marks the result page.
        new WebDriverWait(driver, TimeSpan.FromSeconds(30)).Until(d => d.Url.EndsWith("/spin/random"));
        Assert.Equal("The roulette landed on: Tom!", driver.FindElement(By.TagName("body")).Text);
    }
}
