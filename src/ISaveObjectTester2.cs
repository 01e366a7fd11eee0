/*
 * Same save-system participant as ISaveObjectTester but without the pre- and post-save hooks.
 * Start requests a save ID from SaveFileManager.Instance and GiveAdditionalInfoSave returns
 * _additionalInfo. ReadAdditionaInfoFromSave stores the loaded text in _readAdditionalInfo and
 * returns null.
 */
using UnityEngine;

public class ISaveObjectTester2 : MonoBehaviour, ISaveObject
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

    public void PostLoad()
    {
        Debug.Log("Post load tester :)");
    }

    public string GiveCustomName()
    {
        return null;
    }

    public string[] ReadAdditionaInfoFromSave(string info)
    {
        _readAdditionalInfo = info;
        return null;
    }

    public string GetCategoryOfObjectDataBase()
    {
        return null;
    }
}
