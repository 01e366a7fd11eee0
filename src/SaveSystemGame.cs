/*
 * Stores and reads binary save files under the app's persistent data folder, keeps a second folder
 * for their preview images, and mirrors additions and removals into the Steam cloud save list.
 * Save serializes a SaveFileIO and registers its file name. Load deserializes it back through a
 * binder that remaps types to one assembly. DeleteSaveFile removes a save with its matching image
 * and unregisters it, NameOfFileToDate recovers a timestamp from a save name, and Clear empties
 * both folders.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Steamworks;
using UnityEngine;

public static class SaveSystemGame
{
    public static readonly string Path = Application.persistentDataPath + "/FarmersSaves";
    public static readonly string PathImages = Application.persistentDataPath + "/FarmersIMG";

    public static void Save(SaveFileIO saveData, string fileName)
    {
        // Creating the folder first lets the first save succeed on a fresh install; the call does
        // nothing if the folder already exists.
        Directory.CreateDirectory(Path);

        string fullPath = Path + "/" + fileName;

        BinaryFormatter formatter = new BinaryFormatter();

        // FileMode.Create overwrites an existing save of the same name.
        FileStream fileStream = new FileStream(fullPath, FileMode.Create);

        formatter.Serialize(fileStream, saveData);
        fileStream.Close();

        SteamCloud.Instance.QuickAccessToSaveFileDataBase.AddSaveFileToList(fileName);
    }

    public static SaveFileIO Load(string fileName)
    {
        Directory.CreateDirectory(Path);

        string fullPath = Path + "/" + fileName;

        if (File.Exists(fullPath))
        {
            BinaryFormatter formatter = new BinaryFormatter();
            // The Simple assembly style matches types by assembly name without needing the exact
            // version, and the binder then resolves every type in the "FLProject" assembly.
            formatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
            formatter.Binder = new SerializationBinderFromUnityToFL("FLProject");

            FileStream fileStream = new FileStream(fullPath, FileMode.Open);

            var v = formatter.Deserialize(fileStream);

            // The "as" cast yields null rather than throwing if the stream holds some other type.
            SaveFileIO saveData = v as SaveFileIO;

            fileStream.Close();
            return saveData;
        }
        else
        {
            Debug.LogError("Save file not found in: " + fullPath);
            return null;
        }
    }

    public static System.DateTime NameOfFileToDate(string nameOfFile)
    {
        // Expects six underscore-separated integers in the order day, month, year, hour, minute,
        // second, with an optional ".save" suffix; fewer parts or non-numeric parts make the parse
        // or indexing throw.
        string[] NameOFFileDeleted_Save = nameOfFile.Replace(".save", "").Split('_');
        int day = int.Parse(NameOFFileDeleted_Save[0]);
        int month = int.Parse(NameOFFileDeleted_Save[1]);
        int year = int.Parse(NameOFFileDeleted_Save[2]);
        int hour = int.Parse(NameOFFileDeleted_Save[3]);
        int minute = int.Parse(NameOFFileDeleted_Save[4]);
        int second = int.Parse(NameOFFileDeleted_Save[5]);

        System.DateTime file_dataString = new System.DateTime(year, month, day, hour, minute, second);

        return file_dataString;
    }

    public static void Clear()
    {
        Directory.CreateDirectory(Path);

        DirectoryInfo directoryInfo = new DirectoryInfo(Path);
        foreach (FileInfo saveFile in directoryInfo.GetFiles())
        {
            saveFile.Delete();
        }

        // Clear empties the image folder too, but it does not touch the Steam cloud list the way
        // DeleteSaveFile does.
        Directory.CreateDirectory(PathImages);

        directoryInfo = new DirectoryInfo(PathImages);
        foreach (FileInfo imageFile in directoryInfo.GetFiles())
        {
            imageFile.Delete();
        }
    }

    public static void DeleteSaveFile(string nameOfFile)
    {
        // The preview image shares the save's name, with ".png" in place of ".save".
        string imageName = nameOfFile.Replace(".save", ".png");

        string saveFilePath = Path + "/" + nameOfFile;
        string imageFilePath = PathImages + "/" + imageName;

        Utils.DebugRed("delete file: " + saveFilePath);

        File.Delete(saveFilePath);
        File.Delete(imageFilePath);

        SteamCloud.Instance.QuickAccessToSaveFileDataBase.RemoveSaveFileFromList(nameOfFile);
    }
}
