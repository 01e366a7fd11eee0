/*
 * Lists every file in the save folder as a button that loads that save, with extra buttons to
 * save, clear all saves, refresh world items and continue. The list is rebuilt from disk each time
 * the panel is enabled and after each save. The backquote key hides the panel.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class GUISavesConsole : GUIWindow
{
	[SerializeField]	private Transform _buttonListContent;
	[SerializeField]	private GameObject _buttonPrefab;
	[SerializeField]	private Button _saveButton;
	[SerializeField]	private Button _clearButton;
	[SerializeField]	private Button _refreshButton;
	[SerializeField]	private Button _continueButton;
	private GameObject _buttonHandler;

	private void Awake()
	{
		_saveButton.onClick.AddListener(OnClickSaveGame);
		_clearButton.onClick.AddListener(OnClickClear);
		// The refresh runs as a coroutine owned by this window, so deactivating the panel stops
		// it.
		_refreshButton.onClick.AddListener(() => StartCoroutine(WorldItemsManager.Instance.RefreshWithSamePositions()));
		_continueButton.onClick.AddListener(SaveFileManager.Instance.LoadContinue);
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.BackQuote))
		{
			gameObject.SetActive(false);
		}
	}

	public void LoadFilesFromSaveFolder()
	{
		RemoveAllButtons();
		// Directory.GetFiles returns files only, not subfolders, and throws if the folder does not
		// exist.
		var files = Directory.GetFiles(SaveSystemGame.Path);
		foreach (var file in files)
		{
			var saveName = Path.GetFileName(file);
			CreateSaveButton(saveName);
		}
	}

	private void OnClickSaveGame()
	{
		var savedFileName = SaveFileManager.Instance.SaveGame(false);
		CreateSaveButton(savedFileName);
		LoadFilesFromSaveFolder();
	}

	private void OnClickClear()
	{
		SaveSystemGame.Clear();
		RemoveAllButtons();
	}

	private void OnEnable()
	{
		LoadFilesFromSaveFolder();
	}

	private void RemoveAllButtons()
	{
		foreach (Transform button in _buttonListContent)
		{
			// Destroy is deferred to the end of the frame, so removing children while enumerating
			// the transform does not disturb the loop.
			Destroy(button.gameObject);
		}
	}

	private void CreateSaveButton(string fileName)
	{
		_buttonHandler = Instantiate(_buttonPrefab, _buttonListContent);
		// Each new button moves to the top, so a full load shows the files in reverse of GetFiles
		// order.
		_buttonHandler.transform.SetAsFirstSibling();
		_buttonHandler.name = fileName;
		_buttonHandler.transform.GetChild(0).GetComponent<Text>().text = fileName;
		// The lambda captures this call's fileName, so each button loads its own file.
		_buttonHandler.GetComponent<Button>().onClick.AddListener(() => 
			{
				SaveFileManager.Instance.LoadSaveFile(fileName);
			});
	}
}
