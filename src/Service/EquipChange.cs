/*
 * Equips or unequips one of the user's items on one of the user's deck units. Both records are
 * loaded by user id, and the item's part from the equipment sheet picks which of six slots is
 * touched. Equipping frees any item already in that slot and clears the slot on another unit that
 * wore the new item; unequipping clears the unit's slot. Changes are staged in Process and
 * committed only when makeResp calls SaveSQL.
 */
using Newtonsoft.Json;
using Server.Manager;
using Server.Scheduler;
using Server.SQL;
using Server.SQL.Excel;
using Server.System;

namespace Server.Service
{
    public class EquipChange : AbstractService
    {
        EquipChangeReq req = null;

        void SaveSQL()
        {
            Statics.equipmentrSQL.SaveChanges();
            Statics.deckUnitInfoSQL.SaveChanges();
        }

        public override string Process()
        {
            User user = req.user;

            Equipment newEquipment = Statics.equipmentrSQL.SelectItem(user.id, req.equipment_id);
            DeckUnitInfo deckUnitInfo = Statics.deckUnitInfoSQL.SelectItem(user.id, req.unit_id);

            // Stays null unless equipping displaces an item, so change_equipment is null for an
            // equip into an empty slot or for an unequip.
            Equipment changeEquip = null;

            if (newEquipment == null || deckUnitInfo == null)
            {
                throw new RuntimeException("Not Data", Error.NoData);
            }

            // part is handled for 0 to 5; any other value hits the default cases, leaving slots
            // untouched while equip_unit is still set or cleared.
            EquipmentData equipData = Statics.equipmentExcel.getEquipmentData(newEquipment.equipment_data_id);

            if(req.is_equipment)
            {
                switch (equipData.part)
                {
                    case 0:
                        // A nonzero slot value is the id of the item worn there; that item is
                        // reloaded and marked unequipped before the new id overwrites the slot.
                        // For example, part 2 with equip2_id 57 frees item 57 and puts the new
                        // item's id in equip2_id.
                        if(deckUnitInfo.equip0_id != 0)
                        {
                            // The stored slot id must name an existing item of this user, since
                            // the result is used without a null check.
                            changeEquip = Statics.equipmentrSQL.SelectItem(user.id, deckUnitInfo.equip0_id);
                            changeEquip.equip_unit = 0;
                            Statics.equipmentrSQL.Update(changeEquip);
                        }
                        deckUnitInfo.equip0_id = newEquipment.id;
                        break;
                    case 1:
                        if (deckUnitInfo.equip1_id != 0)
                        {
                            changeEquip = Statics.equipmentrSQL.SelectItem(user.id, deckUnitInfo.equip1_id);
                            changeEquip.equip_unit = 0;
                            Statics.equipmentrSQL.Update(changeEquip);
                        }
                        deckUnitInfo.equip1_id = newEquipment.id;
                        break;
                    case 2:
                        if (deckUnitInfo.equip2_id != 0)
                        {
                            changeEquip = Statics.equipmentrSQL.SelectItem(user.id, deckUnitInfo.equip2_id);
                            changeEquip.equip_unit = 0;
                            Statics.equipmentrSQL.Update(changeEquip);
                        }
                        deckUnitInfo.equip2_id = newEquipment.id;
                        break;
                    case 3:
                        if (deckUnitInfo.equip3_id != 0)
                        {
                            changeEquip = Statics.equipmentrSQL.SelectItem(user.id, deckUnitInfo.equip3_id);
                            changeEquip.equip_unit = 0;
                            Statics.equipmentrSQL.Update(changeEquip);
                        }
                        deckUnitInfo.equip3_id = newEquipment.id;
                        break;
                    case 4:
                        if (deckUnitInfo.equip4_id != 0)
                        {
                            changeEquip = Statics.equipmentrSQL.SelectItem(user.id, deckUnitInfo.equip4_id);
                            changeEquip.equip_unit = 0;
                            Statics.equipmentrSQL.Update(changeEquip);
                        }
                        deckUnitInfo.equip4_id = newEquipment.id;
                        break;
                    case 5:
                        if (deckUnitInfo.equip5_id != 0)
                        {
                            changeEquip = Statics.equipmentrSQL.SelectItem(user.id, deckUnitInfo.equip5_id);
                            changeEquip.equip_unit = 0;
                            Statics.equipmentrSQL.Update(changeEquip);
                        }
                        deckUnitInfo.equip5_id = newEquipment.id;
                        break;
                    default:
                        break;
                }
                // 다른 유닛이 끼고 있던 장비면 그 유닛의 칸을 비운다
                if (newEquipment.equip_unit != 0 && newEquipment.equip_unit != deckUnitInfo.id)
                {
                    DeckUnitInfo oldUnit = Statics.deckUnitInfoSQL.SelectItem(user.id, newEquipment.equip_unit);
                    switch (equipData.part)
                    {
                        case 0: oldUnit.equip0_id = 0; break;
                        case 1: oldUnit.equip1_id = 0; break;
                        case 2: oldUnit.equip2_id = 0; break;
                        case 3: oldUnit.equip3_id = 0; break;
                        case 4: oldUnit.equip4_id = 0; break;
                        case 5: oldUnit.equip5_id = 0; break;
                    }
                }
                // Assigned only after the old-unit check, which needs the previous equip_unit
                // value.
                newEquipment.equip_unit = deckUnitInfo.id;
            }
            else
            {
                // The slot for the item's part is cleared on the requested unit, whatever id it
                // currently holds.
                newEquipment.equip_unit = 0;
                switch (equipData.part)
                {
                    case 0:
                        deckUnitInfo.equip0_id = 0;
                        break;
                    case 1:
                        deckUnitInfo.equip1_id = 0;
                        break;
                    case 2:
                        deckUnitInfo.equip2_id = 0;
                        break;
                    case 3:
                        deckUnitInfo.equip3_id = 0;
                        break;
                    case 4:
                        deckUnitInfo.equip4_id = 0;
                        break;
                    case 5:
                        deckUnitInfo.equip5_id = 0;
                        break;
                    default:
                        break;
                }
            }

            Statics.equipmentrSQL.Update(newEquipment);
            Statics.deckUnitInfoSQL.Update(deckUnitInfo);

            return makeResp(newEquipment, deckUnitInfo, changeEquip);
        }

        public override Protocol ProtocolValue() => Protocol.EquipChange;

        public override Req Requst(string json)
        {
            req = JsonConvert.DeserializeObject<EquipChangeReq>(json);
            return req;
        }

        string makeResp(Equipment equipment, DeckUnitInfo deck_unit_info, Equipment change_equipment)
        {
            // Saving here means a built response always follows a commit; an exception earlier in
            // Process leaves the staged changes uncommitted.
            SaveSQL();

            EquipChangeResp resp = new EquipChangeResp();
            resp.equipment = equipment;
            resp.deck_unit_info = deck_unit_info;
            resp.change_equipment = change_equipment;
            return resp.ToJson();
        }
    }
    public class EquipChangeReq : Req
    {
        public int unit_id;
        public int equipment_id;
        public bool is_equipment;
        public override bool IsReceivedAllField()
        {
            // Zero ids are rejected because 0 serves as the empty-slot and unworn marker in this
            // flow.
            if (uuid == "" || unit_id == 0 || equipment_id == 0)
                return false;
            return true;
        }
    }

    public class EquipChangeResp : Resp
    {
        public Equipment equipment;
        public Equipment change_equipment;
        public DeckUnitInfo deck_unit_info;
    }
}
