/// <summary>
/// Contract for saveable objects: ID, skip and loaded flags, custom name, extra string data,
/// category, post-load.
/// </summary>
public interface ISaveObject
{
	int SaveID { get; set; }

	bool IgnoreSave { get; set; }

	bool LoadedBySave { get; set; }

	string GiveCustomName();

	void SendRequestID();

	string GiveAdditionalInfoSave();

	string[] ReadAdditionaInfoFromSave(string info);

	string GetCategoryOfObjectDataBase();

	void PostLoad();
}
