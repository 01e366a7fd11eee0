using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

/// <summary>
/// A float height grid for the -1300..1300 area, saved with BinaryFormatter.
/// </summary>
[Serializable]
public class HighResHeightMapModel
{
    public static readonly string Path = "/StreamingAssets/HeightMap/HighResHeightMap.farmer";

    public const int ResOfHeighMap = 1024;

    public float[,] HeightMap;

    public HighResHeightMapModel()
    {
        this.HeightMap = new float[1024, 1024];
    }

    public void SaveToFile()
    {
        BinaryFormatter binaryFormatter = new BinaryFormatter();
        Debug.Log("Save height map in file: " + Application.dataPath + HighResHeightMapModel.Path);
        FileStream fileStream = new FileStream(Application.dataPath + HighResHeightMapModel.Path, FileMode.Create);
        binaryFormatter.Serialize(fileStream, this);
        fileStream.Close();
    }

    public float GetHeightForPos(Vector2 pos)
    {
        pos += new Vector2(1300f, 1300f);
        // The cell size 20.3125 equals the generator's step of 2600 / 128. For example, (0, 0)
        // maps to cell [64, 64].
        float num = 20.3125f;
        int num2 = Mathf.FloorToInt(pos.x / num);
        int num3 = Mathf.FloorToInt(pos.y / num);
        // Indices are clamped to the array bounds, so outside positions read an edge cell.
        num2 = Mathf.Clamp(num2, 0, 1023);
        num3 = Mathf.Clamp(num3, 0, 1023);
        return this.HeightMap[num2, num3];
    }
}
