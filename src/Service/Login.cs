/*
 * Logs a user in by uuid, or creates a new account from a mail address, then opens a session and
 * stocks each of three reset shops. New accounts get a generated uuid, the default nickname from
 * dynamic data, nine starter units and one deck holding them. For each reset shop index with no
 * row for the user, entries are drawn at random from the reset shop sheet, given an end date at
 * the next daily, weekly or monthly boundary, and inserted together. Everything is returned with
 * the user's inventory, decks and fixed-shop purchase history.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Server.Manager;
using Server.Scheduler;
using Server.SQL;
using Server.SQL.Excel;
using Server.System;

namespace Server.Service
{
    public class Login : AbstractService
    {
        LoginReq req = null;

        public override string Process()
        {
            User user;
            bool newUser = false;
            // Loaded up front because every successful response carries it.
            List<DynamicData> dynamicData = Statics.dynamicDataSQL.Select();
            List<DeckInfo> userDeck = null;
            ItemManager itemManager = null;
            // An empty uuid routes to account creation; a non-empty uuid must match an existing
            // user, whose decks and items are then loaded.
            if (req.uuid == "")
            {
                user = Statics.userSQL.SelectMail(req.mail);
                // 메일만으로는 새 계정만 만든다, 이미 있는 계정은 uuid 로 로그인
                if(user != null)
                {
                    throw new RuntimeException("Already User", Error.ErrorData);
                }  
            }
            else
            {
                user = Statics.userSQL.SelectUuid(req.uuid);
                if (user == null)
                {
                    throw new RuntimeException("Not User", Error.NoData);
                }
                userDeck = Statics.deckInfoSQL.SelectUid(user.id);
                itemManager = new ItemManager(user);
            }
            // user is null here only on the sign-up path.
            if (user == null)
            {
                if (req.mail == "")
                {
                    throw new RuntimeException("Not User", Error.NoData);
                }
                newUser = true;
                user = new User();
                user.mail = req.mail;
                user.uuid = Guid.NewGuid().ToString();
                user.nickname = Statics.dynamicDataSQL.SelectName("defaultNick").value;
                // The user is inserted and committed before any units, deck or shop rows are made,
                // since those all reference user.id.
                Statics.userSQL.Insert(user);
                Statics.userSQL.SaveChanges();



                // 테스트 장비 지급
                itemManager = new ItemManager(user);
                itemManager.addUnit(100001);
                itemManager.addUnit(100002);
                itemManager.addUnit(100003);
                itemManager.addUnit(100004);
                itemManager.addUnit(100005);
                itemManager.addUnit(100006);
                itemManager.addUnit(100007);
                itemManager.addUnit(100008);
                itemManager.addUnit(100009);
                // The deck reads unit ids from box.deckUnitInfo, so the units are saved first.
                itemManager.box.SaveSQL();

                DeckInfo deckInfo = new DeckInfo();
                deckInfo.user_id = user.id;
                deckInfo.deck_type = 1;
                // Slots 0 through 8 take the first nine entries of box.deckUnitInfo, which for a
                // new account are the nine units just added.
                deckInfo.deck_unit0_id = itemManager.box.deckUnitInfo[0].id;
                deckInfo.deck_unit1_id = itemManager.box.deckUnitInfo[1].id;
                deckInfo.deck_unit2_id = itemManager.box.deckUnitInfo[2].id;
                deckInfo.deck_unit3_id = itemManager.box.deckUnitInfo[3].id;
                deckInfo.deck_unit4_id = itemManager.box.deckUnitInfo[4].id;
                deckInfo.deck_unit5_id = itemManager.box.deckUnitInfo[5].id;
                deckInfo.deck_unit6_id = itemManager.box.deckUnitInfo[6].id;
                deckInfo.deck_unit7_id = itemManager.box.deckUnitInfo[7].id;
                deckInfo.deck_unit8_id = itemManager.box.deckUnitInfo[8].id;
                Statics.deckInfoSQL.Insert(deckInfo);
                Statics.deckInfoSQL.SaveChanges();
                // The new deck is the account's only deck, so it is returned without querying.
                userDeck = new List<DeckInfo> { deckInfo };
            }


            string session = SessionScheduler.addSession(user);

            // Starts with the user's stored rows; new draws collect in addresetShopItem and are
            // appended after insertion, so the response holds both.
            List<ResetShopItem> resetShopItem = Statics.resetShopItemSQL.SelectUid(user.id);
            List<ResetShopItem> addresetShopItem = new List<ResetShopItem>();

            // The sheet is read at most once, and only when some shop index needs stocking.
            List<ResetShopItemData> itemDatas = null;

            Random random = new Random();

            // A shop index is restocked only when the user has no row with it at all; existing
            // rows block a new draw whatever their end_date.
            if (resetShopItem.FindIndex(data => data.shop_index == 10001) == -1)
            {
                if (itemDatas == null) itemDatas = Statics.resetShopItemExcel.getResetShopItemData();

                List<ResetShopItemData> shopList = new List<ResetShopItemData>();

                // The first matching sheet row decides how many draws are made, so a shop index
                // with no sheet rows throws ArgumentOutOfRangeException.
                foreach (var item in itemDatas)
                {
                    if (item.shop_index == 10001)
                    {
                        shopList.Add(item);
                    }
                }

                // 10001 에 필요한 데이터
                int itemCount = shopList[0].buy_count;
                // Midnight UTC at the start of the next day, so the daily stock lasts until the
                // day changes.
                DateTime endDate = DateTime.UtcNow.Date.AddDays(1);
                // 데이터 추가
                for (int i = 0; i < itemCount; i++)
                {
                    // Each draw picks a row uniformly, with replacement. Repeats raise count on
                    // the pending entry instead of adding a row; for example, buy_count 3 drawing
                    // rows A, B, A yields A with count 2 and B with count 1.
                    int select = random.Next(0, shopList.Count);
                    int find = addresetShopItem.FindIndex(data => data.reset_shop_item_data_id == shopList[select].index);
                    if (find != -1)
                    {
                        addresetShopItem[find].count++;
                    }
                    else
                    {
                        // 요일 일단위 리셋 아이템
                        ResetShopItem item = new ResetShopItem();
                        item.user_id = user.id;
                        item.reset_shop_item_data_id = shopList[select].index;
                        item.name = shopList[select].name;
                        item.shop_index = shopList[select].shop_index;
                        item.buy_type = shopList[select].buy_type;
                        item.buy = shopList[select].buy;
                        item.reward = shopList[select].reward;
                        item.buy_count = shopList[select].buy_count;
                        // count is the number of purchases left, which BuyShopItem decrements;
                        // buy_count is copied from the sheet.
                        item.count = 1;
                        item.end_date = endDate;
                        addresetShopItem.Add(item);
                    }
                }
            }

            if (resetShopItem.FindIndex(data => data.shop_index == 10002) == -1)
            {
                if (itemDatas == null) itemDatas = Statics.resetShopItemExcel.getResetShopItemData();

                List<ResetShopItemData> shopList = new List<ResetShopItemData>();

                foreach (var item in itemDatas)
                {
                    if (item.shop_index == 10002)
                    {
                        shopList.Add(item);
                    }
                }

                // 10002 에 필요한 데이터
                int itemCount = shopList[0].buy_count;

                DateTime today = DateTime.UtcNow;
                // Days to the next Wednesday; on a Friday, for example, (3 - 5 + 7) % 7 gives 5.
                int daysUntilWednesday = ((int)DayOfWeek.Wednesday - (int)today.DayOfWeek + 7) % 7;
                // On a Wednesday the result is 0, which would end at that day's already-passed
                // midnight, so it becomes 7 for a full week.
                if (daysUntilWednesday == 0) daysUntilWednesday = 7;
                // 다음 수요일의 날짜 구하기
                DateTime endDate = today.Date.AddDays(daysUntilWednesday);

                // 데이터 추가
                for (int i = 0; i < itemCount; i++)
                {
                    // Draws work as in the daily shop; the duplicate search also spans entries
                    // already drawn for other shops in this request.
                    int select = random.Next(0, shopList.Count); 
                    int find = addresetShopItem.FindIndex(data => data.reset_shop_item_data_id == shopList[select].index);
                    if (find != -1)
                    {
                        addresetShopItem[find].count++;
                    }
                    else
                    {
                        // 요일 주단위 리셋 아이템
                        ResetShopItem item = new ResetShopItem();
                        item.user_id = user.id;
                        item.reset_shop_item_data_id = shopList[select].index;
                        item.name = shopList[select].name;
                        item.shop_index = shopList[select].shop_index;
                        item.buy_type = shopList[select].buy_type;
                        item.buy = shopList[select].buy;
                        item.reward = shopList[select].reward;
                        item.buy_count = shopList[select].buy_count;
                        item.count = 1;
                        item.end_date = endDate;
                        addresetShopItem.Add(item);
                    }
                }
            }

            if (resetShopItem.FindIndex(data => data.shop_index == 10003) == -1)
            {
                if (itemDatas == null) itemDatas = Statics.resetShopItemExcel.getResetShopItemData();

                List<ResetShopItemData> shopList = new List<ResetShopItemData>();

                foreach (var item in itemDatas)
                {
                    if (item.shop_index == 10003)
                    {
                        shopList.Add(item);
                    }
                }

                // 10003 에 필요한 데이터
                int itemCount = shopList[0].buy_count;

                DateTime today = DateTime.UtcNow;
                int currentYear = today.Year;
                // The current month is advanced, with December rolling to January of the next
                // year.
                int nextMonth = today.Month;

                if (nextMonth == 12)
                {
                    currentYear++;
                    nextMonth = 1;
                }
                else
                {
                    nextMonth++;
                }

                // Midnight UTC on the first day of the following month.
                DateTime endDate = new DateTime(currentYear, nextMonth, 1, 0, 0, 0, DateTimeKind.Utc);
                // 데이터 추가
                for (int i = 0; i < itemCount; i++)
                {
                    int select = random.Next(0, shopList.Count);
                    int find = addresetShopItem.FindIndex(data => data.reset_shop_item_data_id == shopList[select].index);
                    if (find != -1)
                    {
                        addresetShopItem[find].count++;
                    }
                    else
                    {
                        // 월단위 리셋 아이템
                        ResetShopItem item = new ResetShopItem();
                        item.user_id = user.id;
                        item.reset_shop_item_data_id = shopList[select].index;
                        item.name = shopList[select].name;
                        item.shop_index = shopList[select].shop_index;
                        item.buy_type = shopList[select].buy_type;
                        item.buy = shopList[select].buy;
                        item.reward = shopList[select].reward;
                        item.buy_count = shopList[select].buy_count;
                        item.count = 1;
                        item.end_date = endDate;
                        addresetShopItem.Add(item);
                    }
                }
            }

            // All new rows from the three shops go in one Insert and one commit; nothing is
            // written when every shop was already stocked.
            if (addresetShopItem.Count != 0)
            {
                Statics.resetShopItemSQL.Insert(addresetShopItem);
                Statics.resetShopItemSQL.SaveChanges();

                resetShopItem.AddRange(addresetShopItem);
            }

            List<SQL.ShopItem> shopItem = Statics.shopItemSQL.SelectUid(user.id);
            return makeResp(user, session, dynamicData, userDeck, itemManager, newUser, resetShopItem, shopItem);
        }

        public override Protocol ProtocolValue() => Protocol.Login;

        public override Req Requst(string json)
        {
            req = Newtonsoft.Json.JsonConvert.DeserializeObject<LoginReq>(json);
            return req;
        }

        string makeResp(User user, string session, List<DynamicData> dynamicData, List<DeckInfo> deckInfo, ItemManager itemManager, bool newUser, List<ResetShopItem> resetShopItem, List<SQL.ShopItem> shopItem)
        {
            LoginResp resp = new LoginResp();

            resp.nickname = user.nickname;
            resp.uuid = user.uuid;
            resp.session = session;
            resp.gold = (ulong)user.gold;
            resp.cash = (ulong)(user.free_cash + user.pay_cash);
            resp.new_user = newUser;
            resp.dynamic_data = dynamicData;
            // itemManager is set on both paths, at uuid login or at account creation, so box is
            // available here.
            resp.deck_unit = itemManager.box.deckUnitInfo;
            resp.deck_info = deckInfo;
            resp.equipment = itemManager.box.equipment;
            resp.consumable_item = itemManager.box.consumableItem;
            resp.etc_item = itemManager.box.etcItem;
            resp.reset_shop_item = resetShopItem;
            resp.shop_item = shopItem;

            resp.status = (int)Error.Success;

            return resp.ToJson();
        }
    }
    public class LoginReq : Req
    {
        public string mail;
        public override bool IsReceivedAllField()
        {
            // Fails only when both mail and uuid are absent; empty strings pass and are handled in
            // Process.
            if (mail == null && uuid == null)
                return false;
            return true;
        }

        public override bool GetRedis()
        {
            return true;
        }
    }

    public class LoginResp : Resp
    {
        public string uuid;
        public string session;
        public string nickname;
        public ulong gold;
        public ulong cash;
        public bool new_user;
        public List<DynamicData> dynamic_data;
        public List<DeckUnitInfo> deck_unit;
        public List<DeckInfo> deck_info;
        public List<Equipment> equipment;
        public List<ConsumableItem> consumable_item;
        public List<EtcItem> etc_item;
        public List<ResetShopItem> reset_shop_item;
        public List<ShopItem> shop_item;
    }
}
