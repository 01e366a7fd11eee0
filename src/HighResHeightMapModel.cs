/*
 * Holds a float height grid for the central 2600 by 2600 area, saves it with BinaryFormatter and
 * samples it by world position without rounding heights to bytes.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

[Serializable]
public class HighResHeightMapModel
{
    public static readonly string Path = "/StreamingAssets/HeightMap/HighResHeightMap.farmer";

    public const int ResOfHeighMap = 1024;

    public float[,] HeightMap;

    public HighResHeightMapModel()
    {
        this.HeightMap = new float[HighResHeightMapModel.ResOfHeighMap, HighResHeightMapModel.ResOfHeighMap];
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
        // Shifts -1300..1300 to 0..2600. The cell size 20.3125 is 2600/128, so pos (0, 0) reads
        // [64, 64], and positions inside the range reach only indices 0 to 128, matching the 128
        // by 128 cells that GenerateHighRestHeightMap fills.
        pos += new Vector2(TerrainHeightMapManager.HighResMapRange, TerrainHeightMapManager.HighResMapRange);
        float cellSize = 20.3125f;
        int xIndex = Mathf.FloorToInt(pos.x / cellSize);
        int zIndex = Mathf.FloorToInt(pos.y / cellSize);
        xIndex = Mathf.Clamp(xIndex, 0, 1023);
        zIndex = Mathf.Clamp(zIndex, 0, 1023);
        return this.HeightMap[xIndex, zIndex];
    }
}
