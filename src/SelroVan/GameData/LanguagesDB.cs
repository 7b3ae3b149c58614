namespace SelroVan.GameData
{
    /// <summary>
    /// A language the game can be shown in: its Localization name and its name in itself.
    /// </summary>
    public class LanguageData : AbstractData
    {
        // NGUI Localization language name, e.g. "English".
        [Data(code = 1, name = "name")] public string name;
        // The language's name in itself, shown on its button.
        [Data(code = 2, name = "localized_name")] public string localizedName;
    }

    public class LanguagesDB : AbstractDB<LanguagesDB, LanguageData>
    {
        public override int GetVersion() { return 1; }

        public override string GetTableName() { return "languages"; }
    }
}
