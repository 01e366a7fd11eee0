/*
 * A Unity asset, creatable from the Create menu, that holds editor-assigned lists of prefabs,
 * audio clips, materials, textures, camera profiles and MilkShake shake presets; the class itself
 * only stores them.
 */
using UnityEngine;
using System.Collections.Generic;
using MilkShake;

[CreateAssetMenu(fileName = "DataBasePrefabsLoad", menuName = "DataBasePrefabsLoad")]
public class PrefabsLoadByCategory : ScriptableObject
{
    public List<GameObject> ListOfPrefabs = new List<GameObject>();
    public List<AudioClip> ListOfAudios = new List<AudioClip>();
    public List<Material> ListOfMaterials = new List<Material>();
    public List<Texture> ListOfTextures = new List<Texture>();
    public List<CameraProfile> ListCameraProfiles = new List<CameraProfile>();
    public List<MilkShake.ShakePreset> ListShakePresets = new List<MilkShake.ShakePreset>();


}
