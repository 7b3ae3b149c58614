/*
 * Describes an UnlockArmor operation whose only payload, under data code 0, is the armor type to
 * unlock.
 */
using UnityEngine;
using SelroVan.GameData;
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class UnlockArmorRequest: AbstractOperation
    {
        [Data(code = 0)]
        public AccountData.ArmorType armorType;

        public UnlockArmorRequest() : base(OperationCodes.UnlockArmor) {}
    }
}
