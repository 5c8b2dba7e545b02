/*
 * Sets up the shared state every Server collection test runs against, and gives them Client for
 * requests and Run for processes. The constructor rebuilds the remote repository with the stubs
 * script and deletes the local excel folder. It then starts ProtocolProcessor and the webhook and
 * waits for the first sync. Parallel runs are disabled for the assembly because all tests share
 * static server state, one database and one repository.
 */
using System.Diagnostics;
using System.Text;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;
using Server.System;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Server.Tests;

[CollectionDefinition("Server")]
public class ServerCollection : ICollectionFixture<ServerFixture> { }

/// <summary>
/// Starts what Program.Main starts before serving: the services and the first data sync, here on a
/// new stand-in repository at REMOTE_URL.
/// </summary>
public class ServerFixture
{
    /// <summary>
    /// Walks up from the build output to the first folder that holds stubs.
    /// </summary>
    public static readonly string Root = FindRoot();

    public ServerFixture()
    {
        // Statics reads these variables. Checking them first stops the run with a clear message.
        foreach (var name in new[] { "SQL_URL", "EXCEL_SQL_URL", "REMOTE_URL" })
            if (Environment.GetEnvironmentVariable(name) == null)
                throw new InvalidOperationException(name + " is not set: run through test.runsettings");

        DeleteDirectory(Statics.remoteUrl);
        Run("bash", $"{Root}/stubs/make-remote.sh {Statics.remoteUrl}", Root);
        // Removes any excel folder left in the build output by an earlier run, before the first
        // sync.
        DeleteDirectory(Path.Combine(AppContext.BaseDirectory, "excel"));

        ProtocolProcessor.Init();
        GItWebhook.Init();
        // Init runs the first sync on a thread. Joining it here means no test reads data while the
        // sync is still running.
        GItWebhook.thread.Join();
    }

    static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent;
        return dir.FullName;
    }

    static void DeleteDirectory(string path)
    {
        if (Directory.Exists(path)) Directory.Delete(path, true);
    }

    public static string Run(string file, string args, string dir)
    {
        var process = Process.Start(new ProcessStartInfo(file, args)
        {
            WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true
        });
        string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
        process.WaitForExit();
        // On a nonzero exit the collected output becomes the failure message. On success it is
        // returned.
        Assert.True(process.ExitCode == 0, output);
        return output;
    }
}

/// <summary>
/// Sends requests through ProtocolProcessor.Process as a client does: encrypted JSON in, encrypted
/// JSON out.
/// </summary>
public static class Client
{
    public static readonly Crypto crypto = new Crypto();

    public static JObject SendRaw(string body)
    {
        var context = new DefaultHttpContext();
        context.Request.Body = new MemoryStream(Encoding.UTF8.GetBytes(body));
        var response = new MemoryStream();
        context.Response.Body = response;
        // Process is waited on synchronously. The reply is then read from the memory stream it
        // wrote into.
        ProtocolProcessor.Process(context).GetAwaiter().GetResult();
        // Every reply, errors included, is encrypted with Encrypto, so Decrypto always applies.
        return JObject.Parse(crypto.Decrypto(Encoding.UTF8.GetString(response.ToArray())));
    }

    public static JObject Send(object request) => SendRaw(crypto.Encrypto(JsonConvert.SerializeObject(request)));

    public static JObject Login(string mail = null) =>
        Send(new { cmd = 101, uuid = "", mail = mail ?? Guid.NewGuid() + "@test" });

    /// <summary>Logs a new account in and gives its session.</summary>
    public static string NewSession() => (string)Login()["session"];

    public static JObject Buy(string session, long shopItemIndex, long resetId = -1) =>
        Send(new { cmd = 300, uuid = session, shopItemIndex, reset_id = resetId });

    /// <summary>Reads one value straight from the database.</summary>
    public static object Scalar(string sql, params object[] values)
    {
        using var connection = new NpgsqlConnection(Statics.SQL_URL);
        connection.Open();
        using var command = new NpgsqlCommand(sql, connection);
        // Unnamed parameters bind to $1, $2 and so on, in the order given.
        foreach (var value in values) command.Parameters.Add(new NpgsqlParameter { Value = value });
        return command.ExecuteScalar();
    }

    /// <summary>
    /// Every reply carries a status, error replies included.
    /// </summary>
    public static int Status(this JObject resp) => (int)resp["status"];
}
