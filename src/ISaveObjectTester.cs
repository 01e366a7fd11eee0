/*
 * MonoBehaviour that takes part in the save system. On Start it asks SaveFileManager.Instance for
 * a save ID. When saved it supplies _additionalInfo, and it keeps the text read back from a save
 * in _readAdditionalInfo. It logs at pre-save, post-save and post-load, and returns null for both
 * its custom name and its database category.
 */
using UnityEngine;

public class ISaveObjectTester : MonoBehaviour, ISaveObject, IPrePostSave
{
    public int SaveID { get; set; }
    public bool IgnoreSave { get; set; }
    public bool LoadedBySave { get; set; }

    [SerializeField]
    private string _additionalInfo;
    [SerializeField]
    private string _readAdditionalInfo;

    private void Start()
    {
        SendRequestID();
    }

    public string GiveAdditionalInfoSave()
    {
        return _additionalInfo;
    }

    public void SendRequestID()
    {
        SaveFileManager.Instance.GiveSaveID(this);
    }

    public string GiveCustomName()
    {
        return null;
    }

    public void PostLoad()
    {
        Debug.Log("Post load tester :)");
    }

    public string GetCategoryOfObjectDataBase()
    {
        return null;
    }

    public string[] ReadAdditionaInfoFromSave(string info)
    {
        // The loaded text is kept whole; null is returned in place of any split parts.
        _readAdditionalInfo = info;
        return null;
    }

    public void PreSave()
    {
        Utils.DebugGreen("PRE SAVE");
    }

    public void PostSave()
    {
        Utils.DebugGreen("POST SAVE");
    }
}
