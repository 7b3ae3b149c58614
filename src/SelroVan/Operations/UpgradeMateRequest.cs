/*
 * Describes an UpgradeMate operation naming the mate (data code 0) and the upgrade id to apply
 * (data code 1).
 */
using UnityEngine;
using SelroVan.GameData;
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class UpgradeMateRequest: AbstractOperation
    {
        [Data(code = 0)]
        public AccountData.Mate mate;
        [Data(code = 1)]
        public int upgradeId;

        public UpgradeMateRequest() : base(OperationCodes.UpgradeMate) {}
    }
}
