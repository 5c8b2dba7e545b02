/*
 * Builds the web host, initialises the protocol and webhook handlers, and starts the per-minute
 * session job. It then maps the POST and GET routes and serves on Statics.URL.
 */
using Server.SQL;
using Server.SQL.Excel;
using Server.System;

class Program
{
    static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var app = builder.Build();

        ProtocolProcessor.Init();
        GItWebhook.Init();
        Statics.session.Start();

        app.MapPost("/", ProtocolProcessor.Process);
        app.MapPost("/git", GItWebhook.Process);
        app.MapGet("/spin", Server.HTML.Spin.Main);
        app.MapPost("/spin/random", Server.HTML.Spin.Random);
        app.Run(Statics.URL);
    }
}
