/*
 * Loads and builds two terrain height grids: a 128 by 128 byte grid over -2000..2000 and a float
 * grid over -1300..1300. Awake registers the instance and deserializes whichever files exist,
 * leaving a model null when its file is missing. The Generate methods raycast down onto the
 * terrain layer at each cell and save the result through the model's SaveToFile. Debug mode adds
 * sphere markers and logs.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class TerrainHeightMapManager : MonoBehaviour
{
    public static TerrainHeightMapManager Instance;

    /// <summary>
    /// Half-width of the square the low-res grid covers, centred on the world origin.
    /// </summary>
    public const float LowRestMapRange = 2000f;

    /// <summary>
    /// Half-width of the square the high-res grid covers.
    /// </summary>
    public const float HighResMapRange = 1300f;

    private HeightMapModel _lowResModel;

    private HighResHeightMapModel _highResModel;

    [SerializeField]
    private bool _debugMode;

    public HeightMapModel GetLowResModel
    {
        get
        {
            return this._lowResModel;
        }
    }

    public HighResHeightMapModel GetHighResModel
    {
        get
        {
            return this._highResModel;
        }
    }

    private void Awake()
    {
        TerrainHeightMapManager.Instance = this;
        string lowResPath = Application.dataPath + HeightMapModel.Path;
        if (File.Exists(lowResPath))
        {
            Debug.Log("Load (low res) heightMap from file: " + lowResPath);
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            // A custom binder resolves the stored type names while deserializing.
            binaryFormatter.Binder = new SerializationBinderFromUnityToFL("PriraRa");
            FileStream fileStream = new FileStream(lowResPath, FileMode.Open);
            // The 'as' cast gives null if the file holds another type, which leaves the model
            // unset.
            this._lowResModel = binaryFormatter.Deserialize(fileStream) as HeightMapModel;
            fileStream.Close();
        }
        string highResPath = Application.dataPath + HighResHeightMapModel.Path;
        if (File.Exists(highResPath))
        {
            Debug.Log("Load (High res) heightMap from file: " + highResPath);
            BinaryFormatter highResFormatter = new BinaryFormatter();
            highResFormatter.Binder = new SerializationBinderFromUnityToFL("PriraRa");
            FileStream highResStream = new FileStream(highResPath, FileMode.Open);
            this._highResModel = highResFormatter.Deserialize(highResStream) as HighResHeightMapModel;
            highResStream.Close();
        }
        if (this._debugMode)
        {
            // Drops a sphere every 31 units across -2000..2000 at the sampled height: 130 per
            // axis, or 16,900 in all. This needs the low-res file to have loaded.
            float x = -LowRestMapRange;
            while (x < LowRestMapRange)
            {
                float z = -LowRestMapRange;
                while (z < LowRestMapRange)
                {
                    float heightForPos = this._lowResModel.GetHeightForPos(new Vector2(x, z));
                    GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    sphere.transform.position = new Vector3(x, heightForPos, z);
                    sphere.transform.localScale = new Vector3(2f, 2f, 2f);
                    z += 31f;
                }
                x += 31f;
            }
        }
    }

    public void GenerateLowResHeightMap()
    {
        HeightMapModel heightMapModel = new HeightMapModel();
        int resolution = HeightMapModel.ResOfHeighMap;
        // Each cell spans 31.25 units, and cell i samples x = 31.25 * i - 2000, so i = 0 gives
        // -2000 and i = 127 gives 1968.75.
        float step = 4000f / resolution;
        for (int i = 0; i < resolution; i++)
        {
            for (int j = 0; j < resolution; j++)
            {
                Vector3 rayOrigin = new Vector3(step * i - LowRestMapRange, 1000f, step * j - LowRestMapRange);
                if (this._debugMode)
                {
                    if (i == 0 && j == 0)
                    {
                        Debug.Log(string.Format("First point: {0}", rayOrigin));
                    }
                    if (i == resolution - 1 && j == resolution - 1)
                    {
                        Debug.Log(string.Format("Last point: {0}", rayOrigin));
                    }
                }
                RaycastHit raycastHit;
                // Rays start at height 1000 and reach 2000 units down to -1000, ignoring triggers;
                // a cell with no hit keeps 0.
                if (Physics.Raycast(new Ray(rayOrigin, Vector3.down), out raycastHit, 2000f, Utils.ms_iLayerMask_Terrain, QueryTriggerInteraction.Ignore))
                {
                    heightMapModel.HeightMap[i, j] = this.FromHeightToByte(raycastHit.point.y);
                }
            }
        }
        heightMapModel.SaveToFile();
    }

    public void GenerateHighRestHeightMap()
    {
        HighResHeightMapModel highResHeightMapModel = new HighResHeightMapModel();
        // Samples 128 cells per axis rather than the 1024 the array holds, with a step of 2600/128
        // = 20.3125 to match HighResHeightMapModel.GetHeightForPos, so only indices 0..127 are
        // filled.
        int resolution = 128;
        float step = 2600f / resolution;
        for (int i = 0; i < resolution; i++)
        {
            for (int j = 0; j < resolution; j++)
            {
                Vector3 rayOrigin = new Vector3(step * i - HighResMapRange, 1000f, step * j - HighResMapRange);
                if (this._debugMode)
                {
                    if (i == 0 && j == 0)
                    {
                        Debug.Log(string.Format("First point: {0}", rayOrigin));
                    }
                    if (i == resolution - 1 && j == resolution - 1)
                    {
                        Debug.Log(string.Format("Last point: {0}", rayOrigin));
                    }
                }
                RaycastHit raycastHit;
                if (Physics.Raycast(new Ray(rayOrigin, Vector3.down), out raycastHit, 2000f, Utils.ms_iLayerMask_Terrain, QueryTriggerInteraction.Ignore))
                {
                    highResHeightMapModel.HeightMap[i, j] = raycastHit.point.y;
                }
            }
        }
        highResHeightMapModel.SaveToFile();
    }

    private byte FromHeightToByte(float height)
    {
        // Inverse of FromByteToHeight: 137.6 halves to 68.8, which truncates to 68 and reads back
        // as 136. Heights below 0 give 0, and heights above 510 give 255.
        height /= 2f;
        height = Mathf.Clamp(height, 0f, 255f);
        byte heightByte = (byte)height;
        if (this._debugMode)
        {
            Debug.Log(string.Format("Float to byte result: byte: {0},float: {1}", heightByte, height));
        }
        return heightByte;
    }
}
