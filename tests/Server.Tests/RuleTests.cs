/*
 * Checks the rules the services keep. Some tests send requests on new accounts, so limits such as
 * buy_count start fresh. Others work on User, ItemManager and ItemBox objects built in memory,
 * with no request at all.
 */
using Server.Manager;
using Server.SQL;
using Xunit;

namespace Server.Tests;

/// <summary>
/// The rules the jobs rest on. Shop item and reward ids are rows of stubs/excel/GameData.xlsx.
/// </summary>
[Collection("Server")]
public class RuleTests
{
    [Fact]
    public void Shop_BuyCountLimitAndShortage()
    {
        string session = Client.NewSession();
        Assert.Equal(200, Client.Buy(session, 3).Status());   // buy_count 1
        // A second buy of the same item is refused once its limit is reached.
        Assert.Equal(501, Client.Buy(session, 3).Status());
        // A new account cannot pay this price, so it gets the shortage code.
        Assert.Equal(901, Client.Buy(session, 12).Status());  // gold 1000000
        Assert.Equal(901, Client.Buy(session, 13).Status());  // cash 1000000
    }

    [Fact]
    public void BuyCash_TakesFreeCashFirst()
    {
        var user = new User { free_cash = 30, pay_cash = 50 };
        // Worked: 50 takes all 30 free cash and 20 paid, leaving 0 and 30.
        Assert.True(user.buyCash(50));
        Assert.Equal((0, 30), (user.free_cash, user.pay_cash));
        // 31 is more than the 30 left, so nothing is taken and both balances stay as they were.
        Assert.False(user.buyCash(31));
        Assert.Equal((0, 30), (user.free_cash, user.pay_cash));
        // A zero price succeeds even with no free cash left.
        Assert.True(user.buyCash(0));
    }

    [Fact]
    public void Reward_OwnedCharacterGives2500FreeCash()
    {
        // Every new account already owns this unit, so the reward turns into cash and no unit is
        // added.
        var resp = Client.Buy(Client.NewSession(), 5);   // character 100001, a starter unit
        Assert.Equal(2500, (int)resp["cash"]);
        Assert.Empty(resp["deck_unit"]);
    }

    [Fact]
    public void RandomReward_GivesAlwaysRowsAndDrawsTheOthers()
    {
        // Group 1: gold 50 always (prob -1); etc 400002 (5000) and buff 300001 (3000) out of
        // 10000; the rest falls to 10 free cash (prob 0).
        var user = new User { id = -1 };
        var manager = new ItemManager(user);
        // Draws group 1 200 times. The always row gives 50 gold each time: 10000 in all.
        manager.randomItem(1, 200);

        Assert.Equal(50 * 200, user.gold);
        int etc = manager.box.etcItem.Single().count;
        int buff = manager.box.consumableItem.Single().count;
        // Each draw gives exactly one of the etc item, the buff or 10 free cash, so the three
        // counts add up to 200.
        Assert.Equal(200, etc + buff + user.free_cash / 10);
        // With odds of 50, 30 and 20 percent over 200 draws, every outcome is expected to show up.
        Assert.True(etc > 0 && buff > 0 && user.free_cash > 0);
    }

    [Fact]
    public void ItemBox_SameItemTwiceInOneRequestCountsOnce()
    {
        var box = new ItemBox(new User { id = -1 });
        box.Add(new ConsumableItem { consumable_item_data_id = 300001, count = 2 });
        box.Add(new ConsumableItem { consumable_item_data_id = 300001, count = 3 });
        box.Add(new EtcItem { etc_item_data_id = 400001, count = 4 });
        box.Add(new EtcItem { etc_item_data_id = 400001, count = 5 });

        // Add merges entries by data id. Both the owned list and the added list keep one entry:
        // 2+3 gives 5, and 4+5 gives 9.
        Assert.Equal(5, box.consumableItem.Single().count);
        Assert.Equal(5, box.addConsumableItem.Single().count);
        Assert.Equal(9, box.etcItem.Single().count);
        Assert.Equal(9, box.addEtcItem.Single().count);
    }

    [Fact]
    public void Nickname_RulesAndPrice()
    {
        var login = Client.Login();
        string session = (string)login["session"];
        // Refused names: the default Guest, one character, seventeen characters, and a name with a
        // symbol.
        foreach (string bad in new[] { "Guest", "a", "abcdefghijklmnopq", "bad!name" })
            Assert.Equal(501, Client.Send(new { cmd = 202, uuid = session, newNickname = bad }).Status());

        Assert.Equal(200, Client.Send(new { cmd = 202, uuid = session, newNickname = "First" }).Status());
        // Asking for the current name again is refused. After the free first change, a paid change
        // needs cash this account does not have yet.
        Assert.Equal(501, Client.Send(new { cmd = 202, uuid = session, newNickname = "First" }).Status());
        Assert.Equal(901, Client.Send(new { cmd = 202, uuid = session, newNickname = "Second" }).Status());

        Client.Buy(session, 3);   // 100 paid cash, the price of a later change
        var second = Client.Send(new { cmd = 202, uuid = session, newNickname = "Second" });
        // The change spends the 100 paid cash, seen both in the reply and in the stored row.
        Assert.Equal(0, (int)second["cash"]);
        Assert.Equal(0, Client.Scalar("SELECT pay_cash FROM gamedb.\"user\" WHERE uuid = $1", (string)login["uuid"]));
    }

    [Fact]
    public void Story_OnlyTheNextChapterIsOpen()
    {
        string session = Client.NewSession();
        object Story(int chapter) => new { cmd = 400, uuid = session, story_id = 7, chapter_id = chapter, is_clear = true };
        // Chapter 2 is refused before chapter 1 is cleared, and chapter 3 after it. Clearing
        // chapter 1 again is allowed and keeps the chapter at 1.
        Assert.Equal(501, Client.Send(Story(2)).Status());
        Assert.Equal(1, (int)Client.Send(Story(1))["chapter"]);
        Assert.Equal(501, Client.Send(Story(3)).Status());
        Assert.Equal(1, (int)Client.Send(Story(1))["chapter"]);
    }
}
