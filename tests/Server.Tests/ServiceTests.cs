/*
 * Runs each job end to end as a client does. Each test checks the reply and, where it matters, the
 * stored state, read back by a new login or a direct query. The cmd value picks the job: 101
 * login, 300 shop buy, 200 equipment, 201 deck, 202 nickname, 400 story, and 301 and 302 on a bare
 * session. Each test opens its own account. A login by uuid replaces the session, so later
 * requests must use the newest one.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace Server.Tests;

/// <summary>
/// One test a job, as a client runs it. Shop item ids are rows of stubs/excel/GameData.xlsx.
/// </summary>
[Collection("Server")]
public class ServiceTests
{
    [Fact]
    public void Login_MakesTheAccountAndLogsInAgain()
    {
        string mail = Guid.NewGuid() + "@test";
        var first = Client.Login(mail);
        // A mail with no account creates one named Guest.
        Assert.True((bool)first["new_user"]);
        Assert.Equal("Guest", (string)first["nickname"]);
        var units = first["deck_unit"].Select(n => (int)n["unit_data_id"]).ToList();
        // New accounts get nine starter units, 100001 to 100009, in order.
        Assert.Equal(Enumerable.Range(100001, 9), units);
        var deck = (JObject)first["deck_info"].Single();
        // The single deck holds those nine units slot by slot, from deck_unit0_id to
        // deck_unit8_id.
        Assert.Equal(first["deck_unit"].Select(n => (int)n["id"]), Enumerable.Range(0, 9).Select(i => (int)deck[$"deck_unit{i}_id"]));
        // Distinct and Order let the rows come in any number and order, as long as the three shop
        // indexes appear.
        Assert.Equal(new[] { 10001, 10002, 10003 }, first["reset_shop_item"].Select(n => (int)n["shop_index"]).Distinct().Order());

        string uuid = (string)first["uuid"];
        var byUuid = Client.Send(new { cmd = 101, uuid });
        var again = Client.Send(new { cmd = 101, uuid });
        Assert.Equal(200, byUuid.Status());
        Assert.False((bool)byUuid["new_user"]);
        Assert.Equal(uuid, (string)again["uuid"]);
        // Two logins by uuid return the same account but a new session each time.
        Assert.NotEqual((string)byUuid["session"], (string)again["session"]);
        // Each login replaces the account's session.
        Assert.Equal(502, Client.Send(new { cmd = 0, uuid = (string)byUuid["session"] }).Status());
        Assert.Equal(200, Client.Send(new { cmd = 0, uuid = (string)again["session"] }).Status());

        // A mail alone makes accounts and opens none: the account's uuid is its login.
        var byMail = Client.Login(mail);
        Assert.Equal(501, byMail.Status());
        Assert.Null(byMail["uuid"]);

        // An unknown uuid answers 900, the same code the other tests get for ids the account does
        // not own.
        Assert.Equal(900, Client.Send(new { cmd = 101, uuid = "no-such-uuid" }).Status());
    }

    [Fact]
    public void BuyShopItem_PaysAndGrants()
    {
        var login = Client.Login();
        string session = (string)login["session"];

        // Worked balances: 100 paid cash. Then 1000 gold for 50 cash leaves 50 cash. Then 100 gold
        // for 100 free cash leaves 900 gold and 150 cash.
        var money = Client.Buy(session, 3);     // money: 100 paid cash
        Assert.Equal(100, (int)money["cash"]);
        var cash = Client.Buy(session, 2);      // 50 cash: 1000 gold
        Assert.Equal((1000, 50), ((int)cash["gold"], (int)cash["cash"]));
        var gold = Client.Buy(session, 1);      // 100 gold: 100 free cash
        Assert.Equal((900, 150), ((int)gold["gold"], (int)gold["cash"]));

        // A buy reply lists only what that purchase added, hence Single.
        Assert.Equal(100010, (int)Client.Buy(session, 4)["deck_unit"].Single()["unit_data_id"]);
        Assert.Equal(200001, (int)Client.Buy(session, 6)["equipment"].Single()["equipment_data_id"]);
        var buf = Client.Buy(session, 8)["consumableItem"].Single();
        Assert.Equal((300001, 3), ((int)buf["consumable_item_data_id"], (int)buf["count"]));
        Assert.Equal(300002, (int)Client.Buy(session, 9)["consumableItem"].Single()["consumable_item_data_id"]);
        var etc = Client.Buy(session, 11)["etcItem"].Single();
        Assert.Equal((400001, 5), ((int)etc["etc_item_data_id"], (int)etc["count"]));

        // Logging in again reloads from the database and shows the buys were stored. The ten units
        // are the nine starters plus 100010.
        var again = Client.Send(new { cmd = 101, uuid = (string)login["uuid"] });
        Assert.Equal((900, 150), ((int)again["gold"], (int)again["cash"]));
        Assert.Equal(3, (int)again["consumable_item"].Single(n => (int)n["consumable_item_data_id"] == 300001)["count"]);
        Assert.Equal(10, again["deck_unit"].Count());
    }

    [Fact]
    public void BuyShopItem_ResetShopRowCountsDown()
    {
        var login = Client.Login();
        string session = (string)login["session"];
        var row = login["reset_shop_item"].First(n => (int)n["shop_index"] == 10001);

        // reset_id ties the buy to this row. The first buy uses it up, and a second is refused.
        Assert.Equal(200, Client.Buy(session, 1, (long)row["id"]).Status());
        Assert.Equal(501, Client.Buy(session, 1, (long)row["id"]).Status());
        var again = Client.Send(new { cmd = 101, uuid = (string)login["uuid"] });
        Assert.Equal(0, (int)again["reset_shop_item"].First(n => (int)n["id"] == (int)row["id"])["count"]);
    }

    [Fact]
    public void EquipChange_EquipsSwapsAndUnequips()
    {
        var login = Client.Login();
        string session = (string)login["session"];
        int unit = (int)login["deck_unit"][0]["id"];
        // Both items are part 0, so they compete for slot equip0.
        int first = (int)Client.Buy(session, 6)["equipment"][0]["id"];     // part 0
        int second = (int)Client.Buy(session, 7)["equipment"][0]["id"];    // part 0

        var equip = Client.Send(new { cmd = 200, uuid = session, unit_id = unit, equipment_id = first, is_equipment = true });
        Assert.Equal(first, (int)equip["deck_unit_info"]["equip0_id"]);
        Assert.Equal(unit, (int)equip["equipment"]["equip_unit"]);

        var swap = Client.Send(new { cmd = 200, uuid = session, unit_id = unit, equipment_id = second, is_equipment = true });
        Assert.Equal(second, (int)swap["deck_unit_info"]["equip0_id"]);
        // A swap returns the displaced item in change_equipment, with equip_unit set to 0.
        Assert.Equal(first, (int)swap["change_equipment"]["id"]);
        Assert.Equal(0, (int)swap["change_equipment"]["equip_unit"]);

        // is_equipment false takes the item off, clearing both the slot and its equip_unit.
        var off = Client.Send(new { cmd = 200, uuid = session, unit_id = unit, equipment_id = second, is_equipment = false });
        Assert.Equal(0, (int)off["deck_unit_info"]["equip0_id"]);
        Assert.Equal(0, (int)off["equipment"]["equip_unit"]);

        // Equipment worn by another unit moves, and leaves that unit's slot empty.
        int other = (int)login["deck_unit"][1]["id"];
        Client.Send(new { cmd = 200, uuid = session, unit_id = unit, equipment_id = first, is_equipment = true });
        var moved = Client.Send(new { cmd = 200, uuid = session, unit_id = other, equipment_id = first, is_equipment = true });
        Assert.Equal(other, (int)moved["equipment"]["equip_unit"]);
        // The table confirms the first unit's slot was emptied by the move.
        Assert.Equal(0, Client.Scalar("SELECT equip0_id FROM gamedb.deck_unit_info WHERE id = $1", unit));

        Assert.Equal(900, Client.Send(new { cmd = 200, uuid = session, unit_id = unit, equipment_id = int.MaxValue, is_equipment = true }).Status());
    }

    [Fact]
    public void DeckChange_SetsOwnedUnits()
    {
        var login = Client.Login();
        string session = (string)login["session"];
        int deck = (int)login["deck_info"][0]["id"];
        // The list is reversed so the change is visible: slot 0 gets the last unit.
        int[] units = login["deck_unit"].Select(n => (int)n["id"]).Reverse().ToArray();

        var changed = Client.Send(new { cmd = 201, uuid = session, deck_id = deck, deck_unit = units });
        Assert.Equal(units[0], (int)changed["deck_info"]["deck_unit0_id"]);
        var again = Client.Send(new { cmd = 101, uuid = (string)login["uuid"] });
        Assert.Equal(units[8], (int)again["deck_info"][0]["deck_unit8_id"]);
        // That login replaced the session, so later requests use the new one.
        session = (string)again["session"];

        int[] foreign = units.ToArray();
        // One unit the account does not own makes the whole change answer 900.
        foreign[4] = int.MaxValue;
        Assert.Equal(900, Client.Send(new { cmd = 201, uuid = session, deck_id = deck, deck_unit = foreign }).Status());
        Assert.Equal(900, Client.Send(new { cmd = 201, uuid = session, deck_id = int.MaxValue, deck_unit = units }).Status());
    }

    [Fact]
    public void NicknameChange_FirstChangeIsFreeAndSaved()
    {
        var login = Client.Login();
        string name = "Hero" + Random.Shared.Next(100000);
        var changed = Client.Send(new { cmd = 202, uuid = (string)login["session"], newNickname = name });
        // The first change is free, so cash stays 0.
        Assert.Equal((name, 0), ((string)changed["nickname"], (int)changed["cash"]));

        Assert.Equal(name, (string)Client.Send(new { cmd = 101, uuid = (string)login["uuid"] })["nickname"]);
        Assert.Equal(name, Client.Scalar("SELECT nickname FROM gamedb.\"user\" WHERE uuid = $1", (string)login["uuid"]));
    }

    [Fact]
    public void UpdateStory_ClearsChapterByChapter()
    {
        string session = Client.NewSession();
        Assert.Equal(1, (int)Client.Send(new { cmd = 400, uuid = session, story_id = 1, chapter_id = 1, is_clear = true })["chapter"]);
        Assert.Equal(2, (int)Client.Send(new { cmd = 400, uuid = session, story_id = 1, chapter_id = 2, is_clear = true })["chapter"]);
        // Skipping chapter 3 is refused.
        Assert.Equal(501, Client.Send(new { cmd = 400, uuid = session, story_id = 1, chapter_id = 4, is_clear = true }).Status());
    }

    [Fact]
    public void UseItemAndBuyShopGacha_AnswerALiveSession()
    {
        string session = Client.NewSession();
        // Both commands only check the session: 200 with a live one, 502 without.
        foreach (int cmd in new[] { 301, 302 })
        {
            Assert.Equal(200, Client.Send(new { cmd, uuid = session }).Status());
            Assert.Equal(502, Client.Send(new { cmd, uuid = "no-such-session" }).Status());
        }
    }
}
