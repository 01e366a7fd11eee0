/*
 * Keeps the local save folder in step with Steam Remote Storage through one persistent instance.
 * After SteamManager reports initialization, Update checks once that cloud storage is enabled for
 * both app and account, logs quota and files, and downloads cloud files missing locally. On
 * destroy, if that download pass ran, every cloud file is deleted and the newest ten local saves
 * are uploaded, ordered by the date read from each file name. SteamAPI shutdown runs in whichever
 * of this object and SteamManager is destroyed second, using the two WasDestroyed flags. A
 * quick-access save database is filled a few frames after Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SteamCloud : MonoBehaviour
{
    public static SteamCloud Instance;
    private QuickAccessToSaveFileDataBase _quickAccessToSaveFile;
    public QuickAccessToSaveFileDataBase QuickAccessToSaveFileDataBase => _quickAccessToSaveFile;

    /// <summary>
    /// Static so SteamManager can tell whether this object is already gone when deciding on
    /// shutdown.
    /// </summary>
    public static bool WasDestroyed = false;

    private List<NameWithDate> _infoListOfFiles = new List<NameWithDate>();

    private const bool _debugMode = false;

    private bool _isCloudAvaible;
    private bool _isSetupDone;
    /// <summary>
    /// Set when the download pass runs and cleared if any cloud read comes back short; when false,
    /// nothing is deleted or uploaded on destroy.
    /// </summary>
    private bool _loadedFromCloud;

    /// <summary>
    /// Limits how many files are uploaded, and is also reused as the frame count to wait before
    /// loading the database.
    /// </summary>
    private const int _maxNumberOfFilesToSave = 10;

    private void Awake()
    {
        if (Instance)
        {
            Destroy(this.gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(this);
    
        _quickAccessToSaveFile = new QuickAccessToSaveFileDataBase();
    }

    private void Start()
    {
        Debug.Log("Steam cloud start");
        StartCoroutine(SetupListWithDelay());
    }

    IEnumerator SetupListWithDelay()
    {
        // Yields one frame per iteration, so the database loads ten frames after Start.
        for(int i=0;i<_maxNumberOfFilesToSave; i++)
        {
            yield return 0;
        }

        _quickAccessToSaveFile.LoadSaveFilesToDataBase();
    }

    private void Update()
    {
        // Setup happens once, and only after the Steam API has initialized at least once.
        if(!_isSetupDone && SteamManager.s_EverInitialized)
        { 

            bool isCloudAvaibleForApp = Steamworks.SteamRemoteStorage.IsCloudEnabledForApp(); 
            bool isCloudAvaibleForAcc = Steamworks.SteamRemoteStorage.IsCloudEnabledForAccount();

            Debug.Log("Is cloud avaible for app: " + isCloudAvaibleForApp);
            Debug.Log("Is cloud avaible for acc: " + isCloudAvaibleForAcc);

            ulong bytesInUse;
            ulong bytesToUse;

            Steamworks.SteamRemoteStorage.GetQuota(out bytesInUse, out bytesToUse);

            Debug.Log("Bytes in use: " + bytesInUse + " ,bytes to use: " + bytesToUse);

            // The non-short-circuit & is harmless here because both flags have already been read.
            _isCloudAvaible = isCloudAvaibleForApp & isCloudAvaibleForAcc;

            if (_isCloudAvaible)
            {
                ShowAllFilesInCloud();
                LoadFilesFromCloud();
            }

            _isSetupDone = true;
        }
    }

    public bool IsThisSaveFileFromCloud(string nameOfFile)
    {

        bool returnValue = false;

        try
        {
            // An exception from the Steam call is treated as "not in the cloud".
            returnValue = Steamworks.SteamRemoteStorage.FilePersisted(nameOfFile);
        }
        catch
        {
            returnValue = false;
        }

        return returnValue;

    }

    private void OnDestroy()
    {
        // A duplicate instance, or one that never finished setup, skips the upload and leaves
        // shutdown to SteamManager.
        if (!_isSetupDone || Instance != this)
            return;

        SaveFilesToCloud();


        Debug.Log("Steam clouds Destroy");

        WasDestroyed = true;
        // SteamManager makes the mirror check, so Shutdown runs in the second of the two destroys.
        if (SteamManager.WasDestroyed)
        {
            Steamworks.SteamAPI.Shutdown();
        }
    }

    private void LoadFilesFromCloud()
    {
        _loadedFromCloud = true;

        int fileCount = Steamworks.SteamRemoteStorage.GetFileCount();

        for (int i=0; i<fileCount; i++)
        {
            int size;
            string name = Steamworks.SteamRemoteStorage.GetFileNameAndSize(i, out size);

            if(!String.IsNullOrEmpty(name))
            {
                // Local files are never overwritten by cloud copies; only missing ones are
                // downloaded.
                if (!File.Exists(SaveSystemGame.Path + "/" + name))
                {
                    if (Steamworks.SteamRemoteStorage.FilePersisted(name))
                    {
                        Debug.Log("Save file: " + name + " doesnt exists in location: " + SaveSystemGame.Path + "/" + name +  "   , download it from steam");
                        int sizeToRead = Steamworks.SteamRemoteStorage.GetFileSize(name);
                        byte[] tempFileBytes = new byte[sizeToRead];

                        int bytesRead = Steamworks.SteamRemoteStorage.FileRead(name, tempFileBytes, sizeToRead);
                        // A short read skips this file and also disables the upload on destroy.
                        if (bytesRead != sizeToRead)
                        {
                            Debug.LogError("Cant read file from cloud: " + name);
                            _loadedFromCloud = false;
                            continue;
                        }

                        Debug.Log("Length of bytes array: " + tempFileBytes.Length);
                        File.WriteAllBytes(SaveSystemGame.Path + "/" + name, tempFileBytes);
                    }
                }
                else
                { 
                    Debug.Log("Save file: " + name + "already exists");
                }
            }
        }
    }

    private void SaveFilesToCloud()
    {
        if (!_loadedFromCloud)
            return;

        Debug.Log("Try save file to cloud");

        string[] fileNamesFull = Directory.GetFiles(SaveSystemGame.Path); 

        _infoListOfFiles.Clear();

        foreach (string fileNameFull in fileNamesFull)
        {
            string name = Path.GetFileName(fileNameFull);
            Debug.Log("Name of file: " + name);
            _infoListOfFiles.Add(new NameWithDate { Name = name ,Data = SaveSystemGame.NameOfFileToDate(name)});
        }

        _infoListOfFiles.Sort((NameWithDate x, NameWithDate y) => {
            // Comparing y against x sorts newest first, so the upload limit keeps the most recent
            // saves.
            return y.Data.CompareTo(x.Data);
        });

        Debug.Log("Length of info files: " + _infoListOfFiles.Count);

        // Deleting first leaves the cloud holding only the files pushed next.
        DeleteFilesFromCloud();
        PushFilesToCloud();
    }

    private void DeleteFilesFromCloud()
    {
        int fileCount = Steamworks.SteamRemoteStorage.GetFileCount();

        // Iterates backwards because each delete can shift the indices of the files after it.
        for (int i = fileCount - 1; i >= 0; i--)
        {
            int fileSizeToRead;
            string fileName = Steamworks.SteamRemoteStorage.GetFileNameAndSize(i, out fileSizeToRead);

            if(!String.IsNullOrEmpty(fileName))
            {
                if (Steamworks.SteamRemoteStorage.FileDelete(fileName))
                {
                    Debug.Log("Successful forgot file :" + fileName + "    ,at index: " + i);
                }
            }
        }

        Debug.Log("File count after forgeting: " + Steamworks.SteamRemoteStorage.GetFileCount());
    }

    private void PushFilesToCloud() // call this only when file count is empty
    {
        for(int i=0;i<_infoListOfFiles.Count;i++)
        {
            // Example: with 14 local files, the 10 newest are uploaded and the 4 oldest are
            // dropped from the cloud.
            if (i >= _maxNumberOfFilesToSave)
                break;

            byte[] fileContainerArray = File.ReadAllBytes(SaveSystemGame.Path + "/" + _infoListOfFiles[i].Name);
            if(Steamworks.SteamRemoteStorage.FileWrite(_infoListOfFiles[i].Name, fileContainerArray, fileContainerArray.Length))
            {
                Debug.Log("Success Save to cloud: " + _infoListOfFiles[i].Name);
            }
            else
            {
                Debug.LogError("Cant save to cloud: " + _infoListOfFiles[i].Name);
            }
        }
    }

    private void ShowAllFilesInCloud()
    {
        int fileCount = Steamworks.SteamRemoteStorage.GetFileCount();
  
        Debug.Log("File Count in cloud: " + fileCount);
        for(int i=0;i<fileCount;i++)
        {
            int fileSizeToRead;
            string fileName = Steamworks.SteamRemoteStorage.GetFileNameAndSize(i, out fileSizeToRead);

            Debug.Log("File Size: " + fileSizeToRead + " ,name of file: " + fileName);
        }
    }

    private struct NameWithDate
    {
        public string Name;
        public DateTime Data;
    }
}
