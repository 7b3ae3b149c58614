namespace SelroVan.GameData
{
	/// <summary>
	/// One row of the characters_view table, read through CharactersDB.
	/// </summary>
	public class CharacterData : AbstractData
	{
        // Name for character
		[DataAttribute(code = 1, name = "name")]
		public string name;

        // Description for character
        [DataAttribute(code = 2, name = "description")]
		public string description;

        // Portrait image for character
		[DataAttribute(code = 3, name = "portrait")]
		public string portrait;

        // Default unit prefab id for character
		[DataAttribute( code = 4, name = "default_unit_prefab_id" )]
		public int defaultUnitPrefabId;

	}
}
