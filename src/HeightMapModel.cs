/*
 * Holds a 128 by 128 grid of terrain heights stored as bytes, writes it to a file with
 * BinaryFormatter and samples it by world position.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

[Serializable]
public class HeightMapModel
{
    public static readonly string Path = "/StreamingAssets/HeightMap/HeightMap.farmer";

    public const int ResOfHeighMap = 128;

    public byte[,] HeightMap;

    public HeightMapModel()
    {
        this.HeightMap = new byte[ResOfHeighMap, ResOfHeighMap];
    }

    public void SaveToFile()
    {
        BinaryFormatter binaryFormatter = new BinaryFormatter();
        Debug.Log("Save height map in file: " + Application.dataPath + HeightMapModel.Path);
        FileStream fileStream = new FileStream(Application.dataPath + HeightMapModel.Path, FileMode.Create);
        binaryFormatter.Serialize(fileStream, this);
        fileStream.Close();
    }

    public float GetHeightForPos(Vector2 pos)
    {
        // Shifts world x and z from -2000..2000 to 0..4000. The cell size 31.25 is 4000/128, so
        // pos (100, -500) becomes (2100, 1500) and reads cell [67, 48].
        pos += new Vector2(TerrainHeightMapManager.LowRestMapRange, TerrainHeightMapManager.LowRestMapRange);
        float cellSize = 31.25f;
        int cellX = Mathf.FloorToInt(pos.x / cellSize);
        int cellY = Mathf.FloorToInt(pos.y / cellSize);
        cellX = Mathf.Clamp(cellX, 0, 127);
        cellY = Mathf.Clamp(cellY, 0, 127);
        return this.FromByteToHeight(this.HeightMap[cellX, cellY]);
    }

    public float FromByteToHeight(byte byteIn)
    {
        // Each byte step is 2 units, so heights run from 0 to 510.
        return byteIn * 2f;
    }
}
