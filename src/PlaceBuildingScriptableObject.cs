/*
 * Asset holding four building prefab references and a multi-line description, created from the
 * editor's asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Place Building Info", menuName = "PlaceBuildingInfo/Default")]
public class PlaceBuildingScriptableObject : ScriptableObject
{
    public GameObject Prefab;
    public GameObject Prefab2;
    public GameObject Prefab3;
    public GameObject Prefab4;
    
    [TextArea(5,20)]
    public string Description;
}
