/*
 * Handles a shop purchase, either from the fixed shop table or from one of the user's rotating
 * reset-shop rows when reset_id is given. Process takes price and reward from the chosen source,
 * enforces the purchase limit, charges gold or cash, grants the reward through an ItemManager and
 * records the purchase. Only then does SaveSQL commit everything together. The response carries
 * updated balances plus the items this request added.
 */
using Newtonsoft.Json;
using Server.SQL;
using Server.System;
using System.Collections.Generic;
using Server.SQL.Excel;
using System;
using System.Linq;
using Server.Scheduler;
using Server.Manager;

namespace Server.Service
{
    public class BuyShopItem : AbstractService
    {
        BuyShopItemReq req = null;

        /// <summary>
        /// Writes the changed user row and mirrors nickname and currency fields into the UserInfo
        /// hash keyed by user id. It then commits the user, reset-shop and shop-purchase contexts
        /// and the item box, so Process must finish all its changes first.
        /// </summary>
        void SaveSQL(ItemManager itemManager)
        {
            Statics.userSQL.Update(req.user);
            Dictionary<string, string> userInfo = new Dictionary<string, string>();
            userInfo.Add("nickname", req.user.nickname);
            userInfo.Add("gold", req.user.gold.ToString());
            userInfo.Add("free_cash", req.user.free_cash.ToString());
            userInfo.Add("pay_cash", req.user.pay_cash.ToString());
            Statics.redis.SetHash(userInfo, "UserInfo", req.user.id.ToString());
            Statics.userSQL.SaveChanges();
            Statics.resetShopItemSQL.SaveChanges();
            Statics.shopItemSQL.SaveChanges();
            itemManager.box.SaveSQL();
        }

        public override string Process()
        {
            User user = req.user;

            eBuyType buyType;
            int buy;
            int reward;
            int index;
            ResetShopItem resetShopItem = null;
            // A reset_id of -1 selects the fixed shop table by shopItemIndex; any other value is
            // searched among the user's reset-shop rows.
            if (req.reset_id == -1)
            {
                ShopItemData shopItemData = Statics.shopItemExcel.getShopItemData(req.shopItemIndex);
                // A buy_count of -1 means unlimited. Otherwise the user's stored purchases of this
                // index are counted; for example, buy_count 3 with 3 rows already stored rejects
                // the purchase.
                if (shopItemData.buy_count != -1)
                {
                    List<ShopItem> shopItems = Statics.shopItemSQL.SelectUid(user.id, shopItemData.index);
                    Console.WriteLine(shopItems.Count);
                    if (shopItems.Count >= shopItemData.buy_count)
                    {
                        throw new RuntimeException("Not Buy Count", Error.ErrorData);
                    }
                }

                buyType = shopItemData.buy_type;
                buy = shopItemData.buy;
                reward = shopItemData.reward;
                index = shopItemData.index;
            }
            else
            {
                // Only the user's own rows are searched, so an id belonging to another user yields
                // Not Data.
                resetShopItem = Statics.resetShopItemSQL.SelectUid(user.id).Find(n => n.id == req.reset_id);
                if (resetShopItem == null)
                {
                    throw new RuntimeException("Not Data", Error.NoData);
                }
                // count holds the purchases left in this rotation and is decremented after a
                // successful reward.
                if (resetShopItem.count == 0)
                {
                    throw new RuntimeException("Not Buy Count", Error.ErrorData);
                }

                buyType = resetShopItem.buy_type;
                buy = resetShopItem.buy;
                reward = resetShopItem.reward;
                index = resetShopItem.id;
            }

            switch (buyType)
            {
                case eBuyType.gold:
                    if (user.gold < buy) throw new RuntimeException("Not gold", Error.NoGold);
                    user.gold -= buy;
                    break;
                case eBuyType.cash:
                    if (!user.buyCash(buy)) throw new RuntimeException("Not cash", Error.NoGold);
                    break;
                case eBuyType.money:
                    break;
                default:
                    throw new RuntimeException("Not case", Error.NoData);
            }
            ItemManager itemManager = new ItemManager(user);

            if (reward != 0)
            {
                itemManager.addReward(reward);

                // Fixed-shop purchases are logged as a ShopItem row stamped with UTC time, which
                // is what the buy_count check counts on later calls; reset items instead spend one
                // of their remaining count.
                if (resetShopItem == null)
                {
                    ShopItem item = new ShopItem();
                    item.user_id = user.id;
                    item.shop_item_data_id = index;
                    item.buy_date = DateTime.UtcNow;
                    Statics.shopItemSQL.Insert(item);
                }
                else
                {
                    resetShopItem.count--;
                }
            }
            else
            {
                // Throwing here skips SaveSQL, so none of the in-memory changes made above are
                // saved by this method.
                throw new RuntimeException("ServerError", Error.RuntimeException);
            }
            SaveSQL(itemManager);
            return makeResp(user, itemManager);
        }

        public override Protocol ProtocolValue() => Protocol.BuyShopItem;

        public override Req Requst(string json)
        {
            req = JsonConvert.DeserializeObject<BuyShopItemReq>(json);
            return req;
        }

        string makeResp(User user, ItemManager itemManager)
        {
            BuyShopItemResp resp = new BuyShopItemResp();
            resp.gold = user.gold;
            // cash is reported as the sum of free and paid cash.
            resp.cash = user.free_cash + user.pay_cash;
            // The add lists hold only what this request granted, not the whole inventory.
            resp.deck_unit = itemManager.box.addDeckUnitInfo;
            resp.equipment = itemManager.box.addEquipment;
            resp.consumableItem = itemManager.box.addConsumableItem;
            resp.etcItem = itemManager.box.addEtcItem;
            return resp.ToJson();
        }
    }
    public class BuyShopItemReq : Req
    {
        public long shopItemIndex;
        public long reset_id;

        public override bool IsReceivedAllField()
        {
            // shopItemIndex must be nonzero even when a reset_id is supplied.
            if (uuid == "" || shopItemIndex == 0)
                return false;
            return true;
        }
    }

    public class BuyShopItemResp : Resp
    {
        public long gold;
        public long cash;
        public List<DeckUnitInfo> deck_unit;
        public List<Equipment> equipment;
        public List<ConsumableItem> consumableItem;
        public List<EtcItem> etcItem;
    }
}
