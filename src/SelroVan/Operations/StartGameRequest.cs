/*
 * Starts a mission: local execution validates the chosen armor and mates against the account,
 * stores the mission data on ServerRequest and loads the mission's scene. CheckInput is public and
 * static and throws on the first broken rule, so nothing is stored or loaded when the input is
 * invalid.
 */
using SelroVan.GameData;
using SelroVan.Operations;
using System;
namespace SelroVan.Operations
{
    internal class StartGameRequest : AbstractOperation
    {
        public StartGameRequest()
            : base(OperationCodes.StartGame)
        {
        }

        [Data(code = 0)]
        public int missionId;

        [Data(code = 1)]
        public bool isPvp;

        [Data(code = 2)]
        public AccountData.PlayerUnits[] selectedMates;

        [Data(code = 3)]
        public AccountData.ArmorType selectedArmor;

        protected override void ExecuteImpl()
        {
            CheckInput(account, missionId, selectedMates, selectedArmor, isPvp);
            
            ServerRequest.missionData = MissionsDB.Get(missionId);
            // The scene load is requested only after the mission data has been stored.
            SceneLoaderLogic.LoadScene(MissionsDB.Get(missionId).sceneName);
        }

        public static void CheckInput(AccountData account, int missionId, AccountData.PlayerUnits[] selectedMates, 
            AccountData.ArmorType selectedArmor, bool isPvp)
        {
            if (!account.IsArmorUnlocked(selectedArmor))
            {
                throw new Exception("Selected armor is not unlocked: " + selectedArmor);
            }
            // The mate cap applies only outside PvP; if the mission allows 2 mates, selecting 3
            // throws.
            if (!isPvp)
            {
                int missionMatesCount = GameUtils.GetMissionMatesCount(MissionsDB.Get(missionId));
                if (selectedMates.Length > missionMatesCount)
                {
                    throw new Exception("To many mates selected: " + selectedMates.Length + " > " + missionMatesCount);
                }
            }
            foreach (AccountData.PlayerUnits selectedMate in selectedMates)
            {
                // Mate values below 1 are rejected before any unlock lookup.
                if ((int)selectedMate < 1)
                {
                    throw new Exception("Invalid selected mate: " + selectedMate);
                }
                if (!account.IsMateUnlocked(selectedMate))
                {
                    throw new Exception("Mate is not unlocked: " + selectedMate);
                }
                // Mates must be rested only in non-PvP games; in PvP the unlock check is enough.
                if (!isPvp && !account.GetMateData(selectedMate).IsRested())
                {
                    throw new Exception("Mate is not rested: " + selectedMate);
                }
            }
        }
    }
}
