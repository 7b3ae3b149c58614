/*
 * Holds per-rarity craft chances out of MAX_CHANCE, plus a separate fail chance. It exposes them
 * as cached arrays: the five raw values, or running totals of the first four, which are checked to
 * leave exactly the fifth rarity's share.
 */
using System;
using UnityEngine;
using SelroVan.Utils;

namespace SelroVan.GameData
{
    public class CraftChanceData : AbstractData
    {
        /// <summary>
        /// 1000 stands for 100%, as the message in ToCalculatedArray states.
        /// </summary>
        public const int MAX_CHANCE = 1000;

        [DataAttribute(code = 1, name = "rarity0_chance")]
        public int rarity0;

        [DataAttribute(code = 2, name = "rarity1_chance")]
        public int rarity1;

        [DataAttribute(code = 3, name = "rarity2_chance")]
        public int rarity2;

        [DataAttribute(code = 4, name = "rarity3_chance")]
        public int rarity3;
        
        [DataAttribute(code = 5, name = "rarity4_chance")]
        public int rarity4;

        [DataAttribute(code = 6, name = "fail_chance")]
        public int failChance;

        private int[] _simpleArray;
        private int[] _calculatedArray;

        /// <summary>
        /// Built once and then reused, so every caller gets the same array and a write into it
        /// affects all of them.
        /// </summary>
        public int[] ToSimpleArray()
        {
            if (this._simpleArray == null)
            {
                this._simpleArray = new int[] { rarity0, rarity1, rarity2, rarity3, rarity4 };
            }
            return this._simpleArray;
        }

        /// <summary>
        /// Turns rarity0 to rarity3 into running totals and requires the last total plus rarity4 to
        /// equal MAX_CHANCE, so the rarity4 share is what lies above the last total. For example,
        /// 500, 300, 120, 60, 20 gives [500, 800, 920, 980], and 980 + 20 = 1000. failChance is not
        /// part of this sum.
        /// </summary>
        public int[] ToCalculatedArray()
        {
            if (this._calculatedArray == null)
            {
                this._calculatedArray = new int[] { rarity0, rarity1, rarity2, rarity3 };
                for (int i = 1; i < this._calculatedArray.Length; ++i)
                {
                    this._calculatedArray[i] += this._calculatedArray[i - 1];
                }
                if (this._calculatedArray[this._calculatedArray.Length - 1] + this.rarity4 != MAX_CHANCE)
                {
                    throw new System.Exception("Craft chances summ is not 100%, id=" + this.id);
                }
            }
            return this._calculatedArray;
        }

    }
}
