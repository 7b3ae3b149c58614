namespace SelroVan.GameData
{
    /// <summary>
    /// Server side of a level object that quest events address by its quest object id.
    /// </summary>
    public class QuestObjectData
    {
        public readonly int questObjectId;

        public QuestObjectData(int questObjectId)
        {
            this.questObjectId = questObjectId;
        }
    }
}
