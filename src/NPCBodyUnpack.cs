/*
 * Records, for each skinned mesh in _npcModelPrefab, the hierarchy path of its root bone and of
 * every bone, cut to start at the _splitter segment. SkinMeshToBoneRoot pairs the renderer of the
 * same name under this object with its root bone path. CopyBones stores each skin's list of bone
 * paths, using the same skin order, since both methods call the same GetComponentsInChildren on
 * the prefab. Each method rebuilds its array from scratch, so calling either one again replaces
 * the earlier result.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class NPCBodyUnpack : MonoBehaviour
{
    #region Variables
    [SerializeField] private string _parentOverride;
    [SerializeField] private string _splitter = "/root/";
    [SerializeField] private SkinnedMeshRenderer _smileBlendShapes;
    [SerializeField] private SkinAndBone[] _skinBones;

    [SerializeField, Header("Bone setup")] private GameObject _npcModelPrefab;
    [SerializeField] private Bone[] _bones;
    #endregion


    #region Public Getters
    public SkinAndBone[] GetSkinBones => _skinBones;
    public SkinnedMeshRenderer GetSmileBlend => _smileBlendShapes;
    public Bone[] GetBones => _bones;
    #endregion


    #region Unpacking
    /// <summary>
    /// Builds a slash-separated path from the top of the hierarchy. For example, "Hips" under
    /// "root" under "NPC" gives "/NPC/root/Hips".
    /// </summary>
    public static string GetGameObjectPath(GameObject obj)
    {
        string path = "/" + obj.name;
        while (obj.transform.parent != null)
        {
            obj = obj.transform.parent.gameObject;
            path = "/" + obj.name + path;
        }
        return path;
    }

    public void SkinMeshToBoneRoot()
    {
        SkinnedMeshRenderer[] skins = _npcModelPrefab.GetComponentsInChildren<SkinnedMeshRenderer>();
        _skinBones = new SkinAndBone[skins.Length];

        string[] lineSeperator = { _splitter };

        for (int i = 0; i < skins.Length; i++)
        {
            string skinName = skins[i].name;

            // Looks up the skin by name under this object, so every skin name in the prefab must
            // also exist here; the renderer that gets stored is this object's copy, not the
            // prefab's.
            Transform skinTransform = Utils.FindTransform(transform, skinName);

            SkinnedMeshRenderer skin = skinTransform.GetComponent<SkinnedMeshRenderer>();


            string rootBoneName = GetGameObjectPath(skins[i].rootBone.gameObject);
            // For example, "/NPC/root/Hips/Spine" split on "/root/" gives "/NPC" and "Hips/Spine".
            // Putting the splitter back in front and dropping the first character gives
            // "root/Hips/Spine". Each path must contain the splitter, or index 1 does not exist.
            string[] rootBoneNameSplitted = rootBoneName.Split(lineSeperator, System.StringSplitOptions.None);

            rootBoneName = lineSeperator[0] + rootBoneNameSplitted[1];
            rootBoneName = rootBoneName.Remove(0, 1);

            if (!string.IsNullOrEmpty(_parentOverride))
            {
                // With _parentOverride set to "Body", the path becomes "Body/root/Hips/Spine".
                rootBoneName = _parentOverride + "/" + rootBoneName;
            }

            _skinBones[i] = new SkinAndBone
            {
                SkinnedMeshRenderer = skin,
                Name = rootBoneName,
            };

        }
    }

    public void CopyBones()
    {
        SkinnedMeshRenderer[] skins = _npcModelPrefab.GetComponentsInChildren<SkinnedMeshRenderer>();
        _bones = new Bone[skins.Length];

        string[] lineSeperator = { _splitter };

        for (int i = 0; i < _bones.Length; i++)
        {
            SkinnedMeshRenderer currentSkin = skins[i];
            Bone bone = default;
            // Paths are stored in the same order as currentSkin.bones, which is the order a
            // skinned mesh's bone weights index into.
            bone.BonesInfo = new string[currentSkin.bones.Length];

            for(int x = 0; x < bone.BonesInfo.Length; x++)
            {
                string boneName = GetGameObjectPath(currentSkin.bones[x].gameObject);
                string[] boneNameSplitted = boneName.Split(lineSeperator, System.StringSplitOptions.None);

                boneName = lineSeperator[0] + boneNameSplitted[1];
                boneName = boneName.Remove(0, 1);

                if (!string.IsNullOrEmpty(_parentOverride))
                {
                    boneName = _parentOverride + "/" + boneName;
                }

                bone.BonesInfo[x] = boneName;
            }

            _bones[i] = bone;
        }

    }
    #endregion
}
