/*
 * Keeps every CardData in one static dictionary keyed by id and shared by all instances. The
 * dictionary is filled through the IDatabase import path, the binary load or SetItems. Save writes
 * a version byte, a card count and then each card's own layout, and Load accepts only a matching
 * version byte. Once cards and weapon data are in place, Link resolves each card's weapon; Get and
 * Iterator then serve lookups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SelroVan.GameData
{
    public class CardsDB : IDatabase
    {
        /// <summary>
        /// Load compares the stored byte with this value and ignores data with any other value.
        /// </summary>
        public const byte VERSION = 3;

        string IDatabase.GetTableName() { return "cards"; }

        void IDatabase.Clear()
        {
            _cards.Clear();
        }

        void IDatabase.AddItem(ValuesMap map)
        {
            AddCard(new CardData(map));
        }

        void IDatabase.Save(Stream stream)
        {
            // Closing the BinaryWriter at the end also closes the stream passed in.
            var writer = new BinaryWriter(stream);
            writer.Write(CardsDB.VERSION);
            writer.Write(_cards.Count);
            foreach (var c in _cards.Values)
            {
                c.WriteData(writer);
            }
            writer.Close();
        }

        string IDatabase.GetFileName()
        {
            return "Cards";
        }

        /// <summary>
        /// On a version mismatch it logs and returns without reading, leaving the dictionary as it
        /// was. Otherwise cards are added on top of any existing entries, and a later card replaces
        /// an earlier one with the same id.
        /// </summary>
        void IDatabase.Load(Stream input)
        {
            var reader = new BinaryReader(input);
            byte version = reader.ReadByte();
            if (version != CardsDB.VERSION)
            {
                Log.Error("Reimport cards!\nCards data has wrong version: " + version + ", expected: " + CardsDB.VERSION);
                return;
            }
            int count = reader.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                AddCard(new CardData(reader));
            }
        }

        private static readonly Dictionary<int, CardData> _cards = new Dictionary<int, CardData>();

        public static void SetItems(IEnumerable<CardData> cards)
        {
            _cards.Clear();
            foreach (var card in cards)
            {
                _cards[card.id] = card;
            }
        }

        public static CardData Get(int id)
        {
            // Id 0 is the "no card" value of upgrade links and yields null; any other unknown id
            // throws.
            if (id == 0) return null;
            if (!_cards.ContainsKey(id)) throw new System.Exception("Requested card does not exits: " + id);
            return _cards[id];
        }

        /// <summary>
        /// Must run after the cards are loaded; cards added later keep a null weapon until it runs
        /// again.
        /// </summary>
        public static void Link()
        {
            foreach (var item in _cards)
            {
                if (item.Value != null)
                {
                    item.Value.weapon = WeaponsVisualDB.GetWeaponData(item.Value.weaponId);
                }
            }
        }

        private static void AddCard(CardData card)
        {
            _cards[card.id] = card;
        }

        /// <summary>
        /// Returns the live value collection, so changing the dictionary while a caller enumerates
        /// it makes that enumeration throw.
        /// </summary>
        public static IEnumerable<CardData> Iterator()
        {
            return _cards.Values;
        }
    }
}
