/*
 * Finds which painted terrain layer dominates at a world position. Awake keeps the first instance
 * as the static Instance and destroys the GameObject of any later duplicate.
 * GetActiveTerrainTextureIdx converts the position into alphamap cell coordinates, reads that
 * single cell's layer weights and returns the diffuse texture of the layer with the highest
 * weight.
 */
using UnityEngine;

public class TerrainDetector : MonoBehaviour
{
    public static TerrainDetector Instance { get; private set; }

    public void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }
    private Vector3 ConvertToSplatMapCoordinate(Vector3 worldPosition, Terrain terrain)
    {
        Vector3 splatPosition = new Vector3();
        Vector3 terrainPosition = terrain.transform.position;
        // The offset from the terrain origin is scaled from world size to alphamap resolution.
        // With a terrain at x = 0, size 100 and width 512, world x 25 maps to cell 128.
        splatPosition.x = ((worldPosition.x - terrainPosition.x) / terrain.terrainData.size.x) * terrain.terrainData.alphamapWidth;
        splatPosition.z = ((worldPosition.z - terrainPosition.z) / terrain.terrainData.size.z) * terrain.terrainData.alphamapHeight;
        return splatPosition;
    }

    public Texture GetActiveTerrainTextureIdx(Vector3 position, Terrain terrain)
    {
        Vector3 terrainCord = ConvertToSplatMapCoordinate(position, terrain);
        int activeTerrainIndex = 0;

        float largestValue = 0.0f;

        float[,,] aMap = terrain.terrainData.GetAlphamaps((int)terrainCord.x, (int)terrainCord.z, 1, 1);

        // A 1×1 read gives a [1,1,layers] array, so Length equals the number of layers.
        int length = aMap.Length;

        for (int i = 0; i < length; i++)
        {
            // The strict comparison keeps the lowest index on ties. If every weight is 0, layer 0
            // is returned.
            if (largestValue < aMap[0, 0, i])
            {
                activeTerrainIndex = i;
                largestValue = aMap[0, 0, i];
            }
        }

        return terrain.terrainData.terrainLayers[activeTerrainIndex].diffuseTexture;
    }
}
