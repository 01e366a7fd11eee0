/*
 * Each time the object is enabled, it clears the list and creates one button per file in the save
 * folder. Clicking a button loads that file by its name through SaveFileManager.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class GUIMenuSave : MonoBehaviour
{
    [SerializeField]
    private GameObject _buttonPrefab;
    [SerializeField]
    private GUIPauseMenu _guiPauseMenu;
    [SerializeField]
    private Transform _buttonListContent;
    [SerializeField]
    private Scrollbar _scrollBar;

    private GameObject _buttonHandler;


    private void OnEnable()
    {
        RemoveAllButtons();

        // Directory.GetFiles throws if the folder does not exist, and it does not guarantee any
        // order for the files.
        string[] fileList = Directory.GetFiles(SaveSystemGame.Path);

        foreach (string s in fileList)
        {
            string name = Path.GetFileName(s);
            CreateSaveButton(name);
        }

        _scrollBar.value = 0;

    }
    public void BackToPauseMenu()
    {
    }

    private void RemoveAllButtons()
    {
        // Destroy takes effect at the end of the frame, so the old buttons still exist while the
        // new ones are added.
        foreach (Transform t in _buttonListContent)
        {
            Destroy(t.gameObject);
        }
    }

    private void CreateSaveButton(string fileName)
    {
        _buttonHandler = Instantiate(_buttonPrefab, _buttonListContent);
        // Each new button goes first, so the list shows the files in reverse of the order they
        // were listed.
        _buttonHandler.transform.SetAsFirstSibling();
        _buttonHandler.name = fileName;

        _buttonHandler.transform.GetChild(0).GetComponent<Text>().text = fileName;
        _buttonHandler.GetComponent<Button>().onClick.AddListener(delegate { SaveFileManager.Instance.LoadSaveFile(fileName); });
    }
}
