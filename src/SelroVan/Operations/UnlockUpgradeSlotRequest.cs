/*
 * Describes an UnlockUpgradeSlot operation carrying, under data codes 0 to 2, the upgrade target
 * type, the slot index and the upgrade id.
 */
using UnityEngine;
using SelroVan.GameData;
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class UnlockUpgradeSlotRequest: AbstractOperation
    {
        [Data(code = 0)]
        public UpgradeData.TargetType targetType;
        [Data(code = 1)]
        public int slotIndex;
        [Data(code = 2)]
        public int upgradeId;

        public UnlockUpgradeSlotRequest() : base(OperationCodes.UnlockUpgradeSlot) {}
    }
}
