/*
 * Checks the data sync that fixture startup runs. The workbook in the remote repository becomes
 * compressed client JSON, tables in the excel schema, Statics lookups and a version kept both in
 * ProtocolProcessor.version and in gamedb.dynamic_data. All classes in the Server collection share
 * this state, so whatever one test writes, the others see. The webhook test pushes a changed
 * workbook and joins GItWebhook.thread before any assertion. The ExcelSQL test drops the whole
 * excel schema, and its finally block runs ChangeScript whatever the assertions do.
 */
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using Server.Git;
using Server.System;
using Xunit;

namespace Server.Tests;

[Collection("Server")]
public class DataSyncTests
{
    [Fact]
    public void Sync_WritesClientJsonExcelTablesAndStatics()
    {
        // cryptoData is the compressed JSON served to clients. Decompressing it gives one property
        // per client sheet, six in the test workbook.
        var client = JObject.Parse(Client.crypto.Decompress(ProtocolProcessor.cryptoData));
        Assert.Equal(6, client.Count);
        Assert.Equal(100001, (int)client["RewardData"]["5"]["return_item"]);

        // Server sheets become tables named after the sheet in lower case. Rows are reached by
        // index.
        Assert.Equal(11L, Client.Scalar("SELECT count(*) FROM excel.rewarddata"));
        // Scalar binds $1 by position, so 1L goes to index. The prob of -1 on this row is the
        // always-given marker the random reward rule relies on.
        Assert.Equal(-1, Client.Scalar("SELECT prob FROM excel.randomrewarddata WHERE index = $1", 1L));

        Assert.Equal(1, Statics.shopItemExcel.getShopItemData(3).buy_count);
        Assert.Equal(5, Statics.equipmentExcel.getEquipmentData(200006).part);
        // The in-memory version and the stored row 1 must hold the same value.
        Assert.Equal(Client.Scalar("SELECT value FROM gamedb.dynamic_data WHERE id = 1"), ProtocolProcessor.version);

        // The sync commits to the remote with this subject. git log runs inside the remote folder
        // itself.
        Assert.Contains("update excel data", ServerFixture.Run("git", "log --format=%s", Statics.remoteUrl));
    }

    [Fact]
    public void ExcelSQL_BuildsOddSheetsOnAFreshSchema()
    {
        // Column 0 is client-only; amount, flag and at are empty cells. The second sheet has no rows.
        var odd = new Sheet("oddsheet", new() { "note", "index", "amount", "flag", "at" },
            new() { "client", "server", "server", "server", "server" }, new() { "string", "long", "int", "bool", "time" },
            new() { [1] = new() { ["note"] = "x", ["index"] = 1, ["amount"] = null, ["flag"] = null, ["at"] = null } });
        var empty = new Sheet("emptysheet", new() { "index" }, new() { "server" }, new() { "long" }, new());
        // The file holds plain text, so opening it as a workbook fails.
        string broken = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
        File.WriteAllText(broken, "not a workbook");

        // With the schema gone, DataUpdate has to create the schema and both tables from nothing.
        Client.Scalar("DROP SCHEMA excel CASCADE");
        try
        {
            // Empty cells must be stored as NULL in the int, bool and time columns alike.
            Assert.True(new ExcelSQL(new() { odd, empty }).DataUpdate());
            Assert.Equal(1L, Client.Scalar("SELECT count(*) FROM excel.oddsheet WHERE amount IS NULL AND flag IS NULL AND at IS NULL"));
            Assert.Equal(0L, Client.Scalar("SELECT count(*) FROM excel.emptysheet"));
            // A workbook that cannot be read is reported by a false return, not by an exception.
            Assert.False(new ExcelManager(broken).Play());
        }
        finally
        {
            new XlsxToJson().ChangeScript();
        }
    }

    [Fact]
    public void Downlode_GivesDataOnlyForAnotherVersion()
    {
        // cmd 100 is the data download. A version the server does not hold gets the full
        // compressed data and the current version.
        var old = Client.Send(new { cmd = 100, uuid = "", version = "old" });
        Assert.Equal(ProtocolProcessor.cryptoData, (string)old["data"]);
        Assert.Equal(ProtocolProcessor.version, (string)old["version"]);
        Assert.Contains("EquipmentData", Client.crypto.Decompress((string)old["data"]));

        // A client already on the current version gets an empty data string.
        var current = Client.Send(new { cmd = 100, uuid = "", version = ProtocolProcessor.version });
        Assert.Equal("", (string)current["data"]);
    }

    [Fact]
    public void GitWebhook_ResyncsTheChangedWorkbook()
    {
        string work = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        ServerFixture.Run("git", $"clone -q {Statics.remoteUrl} {work}", Path.GetTempPath());
        // Ticks make the name new on every run, so a later match can only come from this push.
        string name = "Buff " + DateTime.Now.Ticks;
        using (var workbook = new ClosedXML.Excel.XLWorkbook(Path.Combine(work, "GameData.xlsx")))
        {
            // Row 5, column 2 is read back below as the name of item 300001.
            workbook.Worksheet("ConsumableItemData").Cell(5, 2).Value = name;
            workbook.Save();
        }
        // The -c options set an author for this one commit. -a stages the edited workbook.
        ServerFixture.Run("git", "-c user.name=t -c user.email=t@localhost commit -qam change", work);
        ServerFixture.Run("git", "push -q origin main", work);
        Directory.Delete(work, true);

        string id = Guid.NewGuid().ToString();
        var context = new DefaultHttpContext();
        context.Request.Headers["X-Gitea-Delivery"] = id;
        GItWebhook.isUpdate = true;
        Assert.Contains("Success", GItWebhook.Process(context));
        // Process starts the sync on this thread and returns at once. Joining waits for the sync
        // to end.
        GItWebhook.thread.Join();

        Assert.Equal(id, ProtocolProcessor.version);
        Assert.Equal(id, Client.Scalar("SELECT value FROM gamedb.dynamic_data WHERE id = 1"));
        Assert.Equal(name, Statics.consumableItemExcel.getConsumableItemData(300001).name);
        Assert.Equal(name, Client.Scalar("SELECT name FROM excel.consumableitemdata WHERE index = $1", 300001L));
        var download = Client.Send(new { cmd = 100, uuid = "", version = "old" });
        Assert.Equal(id, (string)download["version"]);
        Assert.Contains(name, Client.crypto.Decompress((string)download["data"]));

        // Without the header the call answers an error, and the next call is let through at once.
        GItWebhook.isUpdate = true;
        Assert.Contains("-1", GItWebhook.Process(new DefaultHttpContext()));
        Assert.Contains("Success", GItWebhook.Process(new DefaultHttpContext()));
    }
}
