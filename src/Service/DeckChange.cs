/*
 * Replaces the nine unit slots of one of the user's decks. Process first checks that every nonzero
 * unit id in the request belongs to the user, then finds the deck by id. When all nine slots
 * already match, it returns the deck without a write; otherwise it copies the slots, updates the
 * row and commits through SaveSQL.
 */
using Newtonsoft.Json;
using Server.Manager;
using Server.Scheduler;
using Server.SQL;
using Server.System;
using System.Collections.Generic;

namespace Server.Service
{
    public class DeckChange : AbstractService
    {
        DeckChangeReq req = null;

        void SaveSQL()
        {
            Statics.deckInfoSQL.SaveChanges();
        }

        public override string Process()
        {
            User user = req.user;

            List<DeckInfo> userDeck = Statics.deckInfoSQL.SelectUid(user.id);
            List<DeckUnitInfo> userUnit = Statics.deckUnitInfoSQL.SelectUid(user.id);

            // Zero marks an empty slot and is skipped, so a deck with blanks passes; each nonzero
            // id is checked only for ownership.
            for (int i = 0; i < req.deck_unit.Length; i++)
            {
                if (req.deck_unit[i] == 0) continue;

                long unit_id = req.deck_unit[i];
                if (userUnit.FindIndex(data => data.id == unit_id) == -1) throw new RuntimeException("Not Unit", Error.NoData);
            }

            int deckIndex = -1;
            for (int i = 0; i < userDeck.Count; i++)
            {
                if (userDeck[i].id == req.deck_id)
                {
                    deckIndex = i;
                    break;
                }
            }
            if (deckIndex == -1) throw new RuntimeException("Not Deck", Error.NoData);


            // Indexes 0 through 8 depend on the length-nine rule in
            // DeckChangeReq.IsReceivedAllField; a shorter array would throw
            // IndexOutOfRangeException.
            if (userDeck[deckIndex].deck_unit0_id == req.deck_unit[0] &&
                userDeck[deckIndex].deck_unit1_id == req.deck_unit[1] &&
                userDeck[deckIndex].deck_unit2_id == req.deck_unit[2] &&
                userDeck[deckIndex].deck_unit3_id == req.deck_unit[3] &&
                userDeck[deckIndex].deck_unit4_id == req.deck_unit[4] &&
                userDeck[deckIndex].deck_unit5_id == req.deck_unit[5] &&
                userDeck[deckIndex].deck_unit6_id == req.deck_unit[6] &&
                userDeck[deckIndex].deck_unit7_id == req.deck_unit[7] &&
                userDeck[deckIndex].deck_unit8_id == req.deck_unit[8]
                )
            {
                // Returning early avoids a database commit when nothing changed; the response is
                // the same either way.
                return makeResp(userDeck[deckIndex]);
            }

            userDeck[deckIndex].deck_unit0_id = req.deck_unit[0];
            userDeck[deckIndex].deck_unit1_id = req.deck_unit[1];
            userDeck[deckIndex].deck_unit2_id = req.deck_unit[2];
            userDeck[deckIndex].deck_unit3_id = req.deck_unit[3];
            userDeck[deckIndex].deck_unit4_id = req.deck_unit[4];
            userDeck[deckIndex].deck_unit5_id = req.deck_unit[5];
            userDeck[deckIndex].deck_unit6_id = req.deck_unit[6];
            userDeck[deckIndex].deck_unit7_id = req.deck_unit[7];
            userDeck[deckIndex].deck_unit8_id = req.deck_unit[8];

            Statics.deckInfoSQL.Update(userDeck[deckIndex]);
            SaveSQL();

            return makeResp(userDeck[deckIndex]);
        }

        public override Protocol ProtocolValue() => Protocol.DeckChange;

        public override Req Requst(string json)
        {
            req = JsonConvert.DeserializeObject<DeckChangeReq>(json);
            return req;
        }

        string makeResp(DeckInfo changeDeck)
        {
            DeckChangeResp resp = new DeckChangeResp();
            resp.deck_info = changeDeck;
            return resp.ToJson();
        }
    }
    public class DeckChangeReq : Req
    {
        public int deck_id;
        public int[] deck_unit;

        public override bool IsReceivedAllField()
        {
            // deck_id 0 is rejected, and deck_unit must hold exactly nine entries. A missing array
            // throws NullReferenceException here instead of returning false.
            if (uuid == "" || deck_id == 0 || deck_unit.Length != 9)
                return false;
            return true;
        }
    }

    public class DeckChangeResp : Resp
    {
        public DeckInfo deck_info;
    }
}
