/*
 * Maps a world position to a graph bitmask by testing it against a list of axis-aligned XZ
 * rectangles, each with its own graph index; the first rectangle that strictly contains the point
 * decides. With Debug on, every rectangle is drawn in the editor as a flat colored box.
 */
using Pathfinding;
using System.Collections.Generic;
using UnityEngine;

public class AStarGraphMask : MonoBehaviour
{
    public List<GraphCordinatesAndMask> Graphs;
    public bool Debug;
    public static AStarGraphMask Instance { get; set; }
    private void Awake()
    {
        Instance = this;
    }


    /// <summary>
    /// Returns 1 &lt;&lt; Mask for the first matching area, so Mask 2 gives 4. A point on an edge
    /// or outside every area falls back to 1. The test only works when Start is the lower x/z
    /// corner and End is the upper one.
    /// </summary>
    public int GetGraphMaskByPos(Vector3 pos)
    {
        foreach(GraphCordinatesAndMask data in Graphs)
        {
            bool pos1IsBigger = pos.x > data.Start.x && pos.z > data.Start.z;
            bool pos2IsBigger = pos.x < data.End.x && pos.z < data.End.z;
            if (pos1IsBigger && pos2IsBigger)
            {
                return 1 << data.Mask;
            }
        }
        return 1;
    }
    private void OnDrawGizmos()
    {
        if (Debug == false)
            return;

        foreach(GraphCordinatesAndMask data in Graphs)
        {
            Vector3 centerPos = Vector3.Lerp(data.Start, data.End, 0.5f);
            // Boxes are drawn at y 500 and are 20 units tall; their x and z sizes are the absolute
            // spans between Start and End.
            centerPos.y = 500;
            float distX = Vector3.Distance(new Vector3(data.Start.x, 0, 0), new Vector3(data.End.x, 0, 0));
            float distZ = Vector3.Distance(new Vector3(0, 0, data.Start.z), new Vector3(0, 0, data.End.z));

            Gizmos.color = data.Color;
            Gizmos.DrawCube(centerPos, new Vector3(distX, 20, distZ));
        }
    }

    [System.Serializable]
    public struct GraphCordinatesAndMask
    {
        public Vector3 Start;
        public Vector3 End;
        public Color Color;
        public int Mask;

        public GraphCordinatesAndMask(Vector3 inS, Vector3  inE, int inMask, Color inColor)
        {
            Start = inS;
            End = inE;
            Color = inColor;
            Mask = inMask;
        }
    }
}
