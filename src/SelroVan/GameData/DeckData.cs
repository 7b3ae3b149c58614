using System;
using System.Collections.Generic;

namespace SelroVan.GameData
{
    /// <summary>
    /// A deck: its cards by id, one entry per copy, and whether it is shuffled.
    /// </summary>
    public class DeckData : AbstractData
    {
        [Data(code = 1, name = "is_shuffle")] public bool isShuffle;
        // One entry per copy, in deck order.
        [Data(code = 2, name = "card_ids")] public int[] cardIds;

        private CardData[] _cards;

        public CardData[] cards
        {
            get { return _cards ?? (_cards = Array.ConvertAll(cardIds, CardsDB.Get)); }
        }
    }

    public class DecksDB : AbstractDB<DecksDB, DeckData>
    {
        public override int GetVersion() { return 1; }

        public override string GetTableName() { return "decks"; }

        public static Dictionary<int, int> GetAsAccountDeck(int deckId)
        {
            return ConvertToAccountDeck(Get(deckId).cardIds);
        }

        public static Dictionary<int, int> GetAccountFreeCards()
        {
            return GetAsAccountDeck(GameParameters.freeCardsDeckId);
        }

        // Card id to number of copies.
        public static Dictionary<int, int> ConvertToAccountDeck(int[] cardIds)
        {
            var result = new Dictionary<int, int>();
            foreach (int id in cardIds)
            {
                int count;
                result.TryGetValue(id, out count);
                result[id] = count + 1;
            }
            return result;
        }
    }
}
