/*
 * Grants rewards to one user and stages them for saving. ItemManager looks up a reward row by id,
 * then either changes the user's gold or cash in place or builds unit, equipment, consumable or
 * etc. records and hands them to its ItemBox; a random-type consumable leads into randomItem,
 * which draws from a reward group. ItemBox holds the user's four item lists, loaded when it is
 * built, plus four lists of records added since, and its SaveSQL writes the user and the new
 * records back. Nothing is stored until box.SaveSQL is called, and both classes share one User
 * object, so currency changes made here are what SaveSQL updates.
 */
using System.Collections.Generic;
using System.Linq;
using Server.SQL;
using Server.SQL.Excel;

using Server.System;

namespace Server.Manager
{
    /// <summary>
    /// Each instance is bound to one user and loads that user's items once, when it is constructed.
    /// </summary>
    public class ItemManager
    {
        User user;
        /// <summary>
        /// Public so callers can read the staged items and call SaveSQL after granting.
        /// </summary>
        public ItemBox box;

        public ItemManager(User user)
        {
            this.user = user;
            box = new ItemBox(user);
        }

        /// <summary>
        /// Grants the reward row with id reward. Currency types add return_count to the in-memory
        /// User, and item types turn return_item into a record for the box. A type with no case
        /// here throws RuntimeException with Error.NoData, and a refused box.Add for equipment,
        /// consumables or etc. items also throws.
        /// </summary>
        public void addReward(long reward)
        {
            RewardData data = Statics.rewardExcel.getRewardData(reward);

            switch(data.reward_item_type)
            {
                case eRewardItemType.gold:
                {
                    user.gold += data.return_count;
                    break;
                }
                case eRewardItemType.freecash:
                {
                    user.free_cash += data.return_count;
                    break;
                }
                case eRewardItemType.paycash:
                {
                    user.pay_cash += data.return_count;
                    break;
                }
                case eRewardItemType.character:
                {
                    DeckUnitInfo tempDeckUnit = new DeckUnitInfo();
                    tempDeckUnit.user_id = user.id;
                    tempDeckUnit.unit_data_id = data.return_item;
                    // Add refuses a unit whose unit_data_id the user already owns, and the refusal
                    // is paid out as 2500 free cash instead of a second unit.
                    if (!box.Add(tempDeckUnit))
                        user.free_cash += 2500;
                    break;
                }
                case eRewardItemType.equipment:
                {
                    // One generator serves every piece of this reward, and each piece gets
                    // rand_stats from Next(5), a value from 0 to 4. Example: return_count 3 makes
                    // three separate Equipment records, each with its own roll.
                    global::System.Random r = new global::System.Random();

                    for (int i = 0; i < data.return_count; i++)
                    {
                        Equipment newItem = new Equipment();
                        newItem.user_id = user.id;
                        newItem.equip_unit = 0;
                        newItem.rand_stats = r.Next(5);
                        newItem.equipment_data_id = data.return_item;
                        if (!box.Add(newItem))
                            throw new RuntimeException("Unknown Error [box.Add(equipment)]", Error.RuntimeException);
                    }
                    break;
                }
                case eRewardItemType.consumable:
                {
                    // Consumables are routed by the item table's item_type: buf and use become one
                    // stack of return_count, and random opens the group named in reward.
                    ConsumableItemData consumableItemData = Statics.consumableItemExcel.getConsumableItemData(data.return_item);
                        
                    // Any other item_type matches no case, so nothing is granted and no error is
                    // raised.
                    switch (consumableItemData.item_type)
                    {
                        case eItemType.buf:
                        case eItemType.use:
                        {
                            ConsumableItem tempConsumableItem = new ConsumableItem();
                            tempConsumableItem.user_id = user.id;
                            tempConsumableItem.consumable_item_data_id = data.return_item;

                            tempConsumableItem.count = data.return_count;

                            if (!box.Add(tempConsumableItem))
                                throw new RuntimeException("Unknown Error [box.Add(consumableItem)]", Error.RuntimeException);
                        } break;
                        
                        case eItemType.random:
                        {
                            // Passing return_count as count opens the group that many times, and
                            // the group's guaranteed rows are multiplied by it.
                            randomItem(consumableItemData.reward, data.return_count);
                        } break;
                    }
                    break;
                }
                case eRewardItemType.etc:
                {
                    EtcItem tempEtcItem = new EtcItem();
                    tempEtcItem.user_id = user.id;
                    tempEtcItem.etc_item_data_id = data.return_item;
                    tempEtcItem.count = data.return_count;
                    if (!box.Add(tempEtcItem))
                        throw new RuntimeException("Unknown Error [box.Add(etcItem)]", Error.RuntimeException);

                    break;
                }
                default:
                    throw new RuntimeException("Not case", Error.NoData);
            }
        }

        /// <summary>
        /// Grants one unit outside the reward table, under the same rule that turns a duplicate
        /// into 2500 free cash.
        /// </summary>
        public void addUnit(int unitDataId)
        {
            DeckUnitInfo tempDeckUnit = new DeckUnitInfo();
            tempDeckUnit.user_id = user.id;
            tempDeckUnit.unit_data_id = unitDataId;
            if (!box.Add(tempDeckUnit))
                user.free_cash += 2500;
        }

        /// <summary>
        /// Opens random reward group group count times. The rows fall into three kinds by prob:
        /// rows with -1 are always granted, rows with 0 are fallbacks, and rows with a positive
        /// prob are weighted out of 10000. Each of the count draws then grants one chosen row once.
        /// </summary>
        public void randomItem(int group, int count)
        {
            List<RandomRewardData> tempRData = Statics.randomRewardExcel.getRandomRewardDataGroup(group);
            int probSum = 0;
            List<int> zeroIdx = new List<int>();
            List<int> probIdx = new List<int>();

            //보상을 돌면서
            for(int i = 0; i < tempRData.Count; i++)
            {
                //prob가 -1인 아이템들은 hidden정보에 따라 즉시 지급한다.
                if(tempRData[i].prob == -1)
                {
                    // Guaranteed rows scale with count: a gold row of 100 opened 3 times gives
                    // 300. Equipment, consumable and etc. amounts scale the same way, but a
                    // character row grants a single unit however large count is.
                    switch (tempRData[i].reward_item_type)
                    {
                        case eRewardItemType.gold:
                            {
                                user.gold += tempRData[i].return_count * count;
                                break;
                            }
                        case eRewardItemType.freecash:
                            {
                                user.free_cash += tempRData[i].return_count * count;
                                break;
                            }
                        case eRewardItemType.paycash:
                            {
                                user.pay_cash += tempRData[i].return_count * count;
                                break;
                            }
                        case eRewardItemType.character:
                            {
                                DeckUnitInfo tempDeckUnit = new DeckUnitInfo();
                                tempDeckUnit.user_id = user.id;
                                tempDeckUnit.unit_data_id = tempRData[i].reward;
                                if(!box.Add(tempDeckUnit))
                                    user.free_cash += 2500;
                                break;
                            }
                        case eRewardItemType.equipment:
                            {
                                global::System.Random r = new global::System.Random();

                                // Pieces per opening times openings: return_count 2 with count 3
                                // makes six records.
                                int tempCount = tempRData[i].return_count * count;
                                for (int j = 0; j < tempCount; j++)
                                {
                                    Equipment newItem = new Equipment();
                                    newItem.user_id = user.id;
                                    newItem.equip_unit = 0;
                                    newItem.rand_stats = r.Next(5);
                                    newItem.equipment_data_id = tempRData[i].reward;
                                    if (!box.Add(newItem))
                                        throw new RuntimeException("Unknown Error [box.Add(equipment)]", Error.RuntimeException);
                                }
                                break;
                            }
                        case eRewardItemType.consumable:
                            {
                                ConsumableItem tempConsumableItem = new ConsumableItem();
                                tempConsumableItem.user_id = user.id;
                                tempConsumableItem.consumable_item_data_id = tempRData[i].reward;

                                tempConsumableItem.count = tempRData[i].return_count * count;

                                if(!box.Add(tempConsumableItem))
                                    throw new RuntimeException("Unknown Error [box.Add(consumableItem)]", Error.RuntimeException);
                                break;
                            }
                        case eRewardItemType.etc:
                            {
                                EtcItem tempEtcItem = new EtcItem();
                                tempEtcItem.user_id = user.id;
                                tempEtcItem.etc_item_data_id = tempRData[i].reward;
                                tempEtcItem.count = tempRData[i].return_count * count;
                                if (!box.Add(tempEtcItem))
                                    throw new RuntimeException("Unknown Error [box.Add(etcItem)]", Error.RuntimeException);
                                break;
                            }
                        default:
                            throw new RuntimeException("Not case", Error.NoData);
                    }

                    // The granted row is taken out of tempRData, and i steps back so that the next
                    // row, which has moved into slot i, is not skipped. Indexes already saved in
                    // zeroIdx and probIdx are all below i, so the removal does not shift them.
                    tempRData.RemoveAt(i);
                    i--;
                } //전체 비중 상관없이 무조건 하나 당첨시키는 아이템들
                else if(tempRData[i].prob == 0)
                {
                    // Fallback rows are picked only when a weighted draw lands past the weighted
                    // slots.
                    zeroIdx.Add(i);
                } //나머지 일반적인 아이템들
                else
                {
                    // probIdx gets this row's index prob times, so a row with prob 2500 fills 2500
                    // slots. probSum only records whether any weighted row exists; its total is
                    // not used later.
                    probSum += tempRData[i].prob;
                    for(int j = 0; j < tempRData[i].prob; j++)
                    {
                        probIdx.Add(i);
                    }
                }
            }

            // When every row was guaranteed, nothing is left to draw.
            if(tempRData.Count != 0)
            {
                global::System.Random r = new global::System.Random();
                // When only fallback rows remain, each gets one slot. Example: three rows fill
                // probIdx with 0, 1 and 2, and each draw picks one of them uniformly. Otherwise
                // draws range over 10000.
                if(probSum == 0)
                {
                    probSum = tempRData.Count;

                    for(int i = 0; i < probSum; i++)
                    {
                        probIdx.Add(i);
                    }
                } else
                    probSum = 10000;

                for(int i = 0; i < count; i++)
                {
                    // Example: weights 3000 and 2000 fill 5000 slots. ran 0–2999 picks the first
                    // row, 3000–4999 picks the second, and 5000–9999, half of all draws, falls to
                    // a uniformly chosen fallback row.
                    int ran = r.Next(probSum);
                    int tIdx = 0;
                    if(ran < probIdx.Count)
                    {
                        tIdx = probIdx[ran];
                    } else
                    {
                        ran = r.Next(zeroIdx.Count);
                        tIdx = zeroIdx[ran];
                    }

                    // A drawn row is granted once and is not scaled by count; a duplicate
                    // character again becomes 2500 free cash.
                    switch (tempRData[tIdx].reward_item_type)
                    {
                        case eRewardItemType.gold:
                            {
                                user.gold += tempRData[tIdx].return_count;
                                break;
                            }
                        case eRewardItemType.freecash:
                            {
                                user.free_cash += tempRData[tIdx].return_count;
                                break;
                            }
                        case eRewardItemType.paycash:
                            {
                                user.pay_cash += tempRData[tIdx].return_count;
                                break;
                            }
                        case eRewardItemType.character:
                            {
                                DeckUnitInfo tempDeckUnit = new DeckUnitInfo();
                                tempDeckUnit.user_id = user.id;
                                tempDeckUnit.unit_data_id = tempRData[tIdx].reward;
                                if(!box.Add(tempDeckUnit))
                                    user.free_cash += 2500;
                                break;
                            }
                        case eRewardItemType.equipment:
                            {
                                int tempCount = tempRData[tIdx].return_count;
                                for (int j = 0; j < tempCount; j++)
                                {
                                    Equipment newItem = new Equipment();
                                    newItem.user_id = user.id;
                                    newItem.equip_unit = 0;
                                    newItem.rand_stats = r.Next(5);
                                    newItem.equipment_data_id = tempRData[tIdx].reward;
                                    if (!box.Add(newItem))
                                        throw new RuntimeException("Unknown Error [box.Add(equipment)]", Error.RuntimeException);
                                }
                                break;
                            }
                        case eRewardItemType.consumable:
                            {
                                ConsumableItem tempConsumableItem = new ConsumableItem();
                                tempConsumableItem.user_id = user.id;
                                tempConsumableItem.consumable_item_data_id = tempRData[tIdx].reward;
                                tempConsumableItem.count = tempRData[tIdx].return_count;
                                if(!box.Add(tempConsumableItem))
                                    throw new RuntimeException("Unknown Error [box.Add(consumableItem)]", Error.RuntimeException);
                                break;
                            }
                        case eRewardItemType.etc:
                            {
                                EtcItem tempEtcItem = new EtcItem();
                                tempEtcItem.user_id = user.id;
                                tempEtcItem.etc_item_data_id = tempRData[tIdx].reward;
                                tempEtcItem.count = tempRData[tIdx].return_count;
                                if(!box.Add(tempEtcItem))
                                    throw new RuntimeException("Unknown Error [box.Add(etcItem)]", Error.RuntimeException);
                                break;
                            }
                        default:
                            throw new RuntimeException("Not case", Error.NoData);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Keeps two views of each item kind: the full list, holding the loaded rows plus additions,
    /// which all lookups run on, and an add list of records staged since loading. Consumable and
    /// etc. items stack by data id, units are unique by unit_data_id, and equipment never merges.
    /// </summary>
    public class ItemBox
    {
        private List<DeckUnitInfo> _deckUnitInfo;
        public List<DeckUnitInfo> deckUnitInfo { get { return _deckUnitInfo; } }
        public List<DeckUnitInfo> addDeckUnitInfo;

        private List<Equipment> _equipment;
        public List<Equipment> equipment { get { return _equipment; } }
        public List<Equipment> addEquipment;

        private List<ConsumableItem> _consumableItem;
        public List<ConsumableItem> consumableItem { get { return _consumableItem; } }
        public List<ConsumableItem> addConsumableItem;

        private List<EtcItem> _etcItem;
        public List<EtcItem> etcItem { get { return _etcItem; } }
        public List<EtcItem> addEtcItem;

        User user;

        /// <summary>
        /// Loads all four of the user's item lists at once from the SQL helpers; the add lists
        /// start empty.
        /// </summary>
        public ItemBox(User user)
        {
            this.user = user;
            _deckUnitInfo = Statics.deckUnitInfoSQL.SelectUid(user.id);
            _equipment = Statics.equipmentrSQL.SelectUid(user.id);
            _consumableItem = Statics.consumableItemSQL.SelectUid(user.id);
            _etcItem = Statics.etcItemSQL.SelectUid(user.id);

            addDeckUnitInfo = new List<DeckUnitInfo>();
            addEquipment = new List<Equipment>();
            addConsumableItem = new List<ConsumableItem>();
            addEtcItem = new List<EtcItem>();
        }

        /// <summary>
        /// Writes in a fixed order. The user row is updated and saved first, then new units and
        /// equipment are inserted from their add lists, then new consumable and etc. stacks are
        /// inserted, and each table's SaveChanges runs last.
        /// </summary>
        public void SaveSQL()
        {
            Statics.userSQL.Update(user);
            Statics.userSQL.SaveChanges();

            if(addDeckUnitInfo.Count != 0)
                Statics.deckUnitInfoSQL.Insert(addDeckUnitInfo);

            if(addEquipment.Count != 0)
                Statics.equipmentrSQL.Insert(addEquipment);

            if(addConsumableItem.Count != 0)
            {
                // Insert candidates come from the full list, not from addConsumableItem, which
                // only decides whether to look at all. Stacks whose id is still 0 are inserted. A
                // stack merged into a loaded one received that row's id in Add and is left out.
                List<ConsumableItem> temp = new List<ConsumableItem>();
                foreach(ConsumableItem cItem in _consumableItem)
                {
                    if(cItem.id == 0)
                    {
                        temp.Add(cItem);
                    }
                }

                if(temp.Count != 0)
                    Statics.consumableItemSQL.Insert(temp);
            }

            if(addEtcItem.Count != 0)
            {
                // Same selection for etc. items: only entries with id 0 go to Insert.
                List<EtcItem> temp = new List<EtcItem>();
                foreach(EtcItem eItem in _etcItem)
                {
                    if(eItem.id == 0)
                    {
                        temp.Add(eItem);
                    }
                }

                if(temp.Count != 0)
                    Statics.etcItemSQL.Insert(temp);
            }

            // SaveChanges runs on every table, even one that got nothing new.
            Statics.deckUnitInfoSQL.SaveChanges();
            Statics.equipmentrSQL.SaveChanges();
            Statics.consumableItemSQL.SaveChanges();
            Statics.etcItemSQL.SaveChanges();
        }

        /// <summary>
        /// Returns false and changes nothing when the unit is already owned; callers turn that into
        /// 2500 free cash.
        /// </summary>
        public bool Add(DeckUnitInfo item)
        {
            // Ownership is keyed by unit_data_id; units added in this session are in the loaded
            // list too.
            int i = _deckUnitInfo.FindIndex(n => n.unit_data_id == item.unit_data_id);
            if(i == -1) //첫 구매
            {
                _deckUnitInfo.Add(item);
                addDeckUnitInfo.Add(item);
                return true;
            } else
            {
                return false; //중복
            }
        }

        /// <summary>
        /// Stops at the first refused unit and returns false; units before it stay added and
        /// staged.
        /// </summary>
        public bool Add(List<DeckUnitInfo> items)
        {
            foreach(var item in items)
            {
                if(!Add(item))
                    return false;
            }
            
            return true;
        }

        /// <summary>
        /// Each piece is its own record and nothing is merged, so repeated grants of one
        /// equipment_data_id make separate rows.
        /// </summary>
        public bool Add(Equipment item)
        {
            _equipment.Add(item);
            addEquipment.Add(item);

            return true;
        }

        /// <summary>
        /// The single Add never refuses, so this adds every item and returns true.
        /// </summary>
        public bool Add(List<Equipment> items)
        {
            foreach(var item in items)
            {
                if(!Add(item))
                    return false;
            }
            
            return true;
        }

        /// <summary>
        /// Merges by consumable_item_data_id, with both lookups done before any change. A new kind
        /// goes into both lists as one object. For a kind already loaded, the stored count is
        /// raised, and the incoming item takes that row's id and is either staged or folded into
        /// the staged one. Example: a loaded stack of 5 gets grants of 3 and then 2; the stored
        /// count becomes 10, and the first item is staged with count 3, then raised to 5.
        /// </summary>
        public bool Add(ConsumableItem item)
        {
            int i = _consumableItem.FindIndex(n => n.consumable_item_data_id == item.consumable_item_data_id);
            int j = addConsumableItem.FindIndex(n => n.consumable_item_data_id == item.consumable_item_data_id);
            if(i == -1)
            {
                _consumableItem.Add(item);
            } else
            {
                _consumableItem[i].count += item.count;
                item.id = _consumableItem[i].id;
            }

            if(j == -1)
            {
                addConsumableItem.Add(item);
            } else if(addConsumableItem[j] != _consumableItem[i])
            {
                // A stack made new in this request is the same object in both lists, and its
                // count was already raised above.
                addConsumableItem[j].count += item.count;
            }

            return true;
        }

        /// <summary>
        /// Always true, because the single Add never refuses.
        /// </summary>
        public bool Add(List<ConsumableItem> items)
        {
            foreach(var item in items)
            {
                if(!Add(item))
                    return false;
            }
            
            return true;
        }

        /// <summary>
        /// Merges the same way as the consumable Add, keyed by etc_item_data_id.
        /// </summary>
        public bool Add(EtcItem item)
        {
            int i = _etcItem.FindIndex(n => n.etc_item_data_id == item.etc_item_data_id);
            int j = addEtcItem.FindIndex(n => n.etc_item_data_id == item.etc_item_data_id);
            if(i == -1)
            {
                _etcItem.Add(item);
            } else
            {
                _etcItem[i].count += item.count;
                item.id = _etcItem[i].id;
            }
            if(j == -1)
            {
                addEtcItem.Add(item);
            } else if(addEtcItem[j] != _etcItem[i])
            {
                // Same as consumables: a stack made new in this request is raised only once.
                addEtcItem[j].count += item.count;
            }

            return true;
        }

        /// <summary>
        /// Always true, because the single Add never refuses.
        /// </summary>
        public bool Add(List<EtcItem> items)
        {
            foreach(var item in items)
            {
                if(!Add(item))
                    return false;
            }
            
            return true;
        }
    }
}
