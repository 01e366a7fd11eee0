/*
 * Spawns an NPC body through Addressables, attaches it under this object, and rebinds its skinned
 * meshes to bones found by name. It also hands the body's smile blend shape to AINPC and
 * NPCLookAtPlayer. A body kept from an earlier load is reactivated rather than spawned again.
 * _loadingStatus is set to Loaded only once a body is actually in place.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class BodyConnect : AddressableConnect
{
    private GameObject _spawnedBody;
    [SerializeField] private AssetReference _bodyRef;
    public Action OnBodyLoadedEvent { get; set; }

    [SerializeField] private bool _searchInParent;

    /// <summary>
    /// Returns true when the existing body was reused synchronously, and false when an async spawn
    /// was started that will finish in OnBodyLoaded.
    /// </summary>
    protected override bool LoadWhenUnloaded()
    {
        base.LoadWhenUnloaded();

        if (_spawnedBody != null)
        {
            _loadingStatus = LoadingStatus.Loaded;

            _spawnedBody.SetActive(true);

            // Rebind resets the reactivated body's animator so it does not resume in a stale pose.
            _spawnedBody.GetComponent<Animator>().Rebind();
            return true;
        }

        _bodyRef.InstantiateAsync().Completed += OnBodyLoaded;

        return false;
    }

    /// <summary>
    /// Called when body has been loaded completely.
    /// </summary>
    /// <param name="asyncOperationHandle">Operation handle after completion.</param>
    private void OnBodyLoaded(AsyncOperationHandle<GameObject> asyncOperationHandle)
    {
        // Common attach first, then the overridable setup, then the event, so listeners see a
        // fully wired body.
        NPCBodyUnpack npcBodyUnpack = BaseOnBodyLoaded(asyncOperationHandle);

        AdditionalBodyLoaded(npcBodyUnpack);

        OnBodyLoadedEvent?.Invoke();
    }

    protected override void UnloadWhenLoaded()
    {
        base.UnloadWhenLoaded();

        if (_spawnedBody != null)
        {
            // ReleaseInstance hands the instance back to Addressables, which destroys it.
            _bodyRef.ReleaseInstance(_spawnedBody);
        }
    }

    protected override void AfterUnload()
    {
        base.AfterUnload();

        NPCLookAtPlayer lookAtPlayer = GetComponent<NPCLookAtPlayer>();

        if (lookAtPlayer)
        {
            // Tells the look-at component that the blend shapes are no longer connected.
            lookAtPlayer.SetBlendShapesConnected = false;
        }
    }

    private NPCBodyUnpack BaseOnBodyLoaded(AsyncOperationHandle<GameObject> asyncOperationHandle)
    {
        _spawnedBody = asyncOperationHandle.Result;

        _loadingStatus = LoadingStatus.Loaded;

        NPCBodyUnpack npcBodyUnpack = _spawnedBody.GetComponent<NPCBodyUnpack>();

        // Position is zeroed locally, but the world rotation is set to identity, so a rotated
        // parent does not rotate the body.
        npcBodyUnpack.transform.parent = transform;
        npcBodyUnpack.transform.localPosition = Vector3.zero;
        npcBodyUnpack.transform.rotation = Quaternion.identity;
        return npcBodyUnpack;
    }

    protected virtual void AdditionalBodyLoaded(NPCBodyUnpack npcBodyUnpack)
    {
        // Both components must exist on this object; AdditionalBodyLoaded calls them without null
        // checks.
        AINPC aiNpc = GetComponent<AINPC>();
        NPCLookAtPlayer lookAtPlayer = GetComponent<NPCLookAtPlayer>();
        lookAtPlayer.SetBlendShape = npcBodyUnpack.GetSmileBlend;

        aiNpc.SetBlendShapes = npcBodyUnpack.GetSmileBlend;

        lookAtPlayer.PrepareBlendshapes();

        // iterate through all the skin and bones, ugly
        BodyUnpackIterate(npcBodyUnpack);

        aiNpc.Animator.Rebind();
    }

    /// <summary>
    /// Iterates through skinned mesh and bones.
    /// </summary>
    /// <param name="npcBodyUnpack">NPC body.</param>
    protected void BodyUnpackIterate(NPCBodyUnpack npcBodyUnpack)
    {
        // Index i addresses GetSkinBones and GetBones together, so both arrays must be parallel.
        // Transform.Find matches a direct child name or a slash-separated path under this
        // transform or its parent.
        for (int i = 0; i < npcBodyUnpack.GetSkinBones.Length; i++)
        {
            SkinAndBone bodyPart = npcBodyUnpack.GetSkinBones[i];
            // The new bone array keeps the renderer's current bone count, and FillArrayWithBones
            // reads that many names from BonesInfo.
            Transform[] boneHelperTransforms = new Transform[bodyPart.SkinnedMeshRenderer.bones.Length];

            Transform name = _searchInParent ? transform.parent.Find(bodyPart.Name) : transform.Find(bodyPart.Name);

            bodyPart.SkinnedMeshRenderer.rootBone = name;

            FillArrayWithBones(boneHelperTransforms, npcBodyUnpack.GetBones[i]);

            bodyPart.SkinnedMeshRenderer.bones = boneHelperTransforms;
        }
    }

    private IEnumerator DelayedAnimatorActivated(Animator animator)
    {
        // Waits three frames before enabling the animator.
        for (int i = 0; i < 3; i++)
        {
            yield return 0;
        }

        animator.enabled = true;
    }

    private void FillArrayWithBones(Transform[] arrayHelper, Bone bone)
    {
        for (int i = 0; i < arrayHelper.Length; i++)
        {
            arrayHelper[i] = _searchInParent ? transform.parent.Find(bone.BonesInfo[i]) : transform.Find(bone.BonesInfo[i]);
        }
    }
}
