/*
 * Swaps a chicken's living models for a dead model with a detachable head. MakeAnimationDead
 * freezes the animator on the last pose of the Death state by playing it at normalized time 0.99
 * with speed 0. MakeDead hides every living model, shows the dead one, and turns the head into a
 * collidable physics body launched forward. The two material setters pick entry i from their
 * material arrays, so i must be a valid index there.
 */
using UnityEngine;

public class DeadChickenChopOff : MonoBehaviour
{
    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private GameObject[] _aliveModel;
    [SerializeField]
    private GameObject _deadModel;

    [SerializeField]
    private GameObject _deadHead;

    [SerializeField]
    private SkinnedMeshRenderer[] _skinnedMeshRenderersAlive;

    [SerializeField]
    private Material[] _aliveMaterials;

    [SerializeField]
    private MeshRenderer[] _meshRednererDead;

    [SerializeField]
    private Material[] _deadMaterials;

    public void MakeAnimationDead()
    {
        _animator.Play("Death", 0, 0.99f);
        _animator.speed = 0f;
    }

    public void MakeDead()
    {
        foreach (var a in _aliveModel)
        {
            a.SetActive(false);
        }
        _deadModel.SetActive(true);
        _deadHead.GetComponent<Collider>().enabled = true;
        float launchForce = 2.5f;
        // Tilting a quarter of the right vector into the forward vector sends the head forward and
        // slightly sideways; with VelocityChange the head moves at 2.5 units per second regardless
        // of its mass.
        Vector3 launchDirection = (_deadHead.transform.forward + _deadHead.transform.right * 0.25f).normalized;
        Rigidbody headRb = _deadHead.GetComponent<Rigidbody>();
        headRb.isKinematic = false;
        headRb.AddForce(launchDirection * launchForce, ForceMode.VelocityChange);
    }

    public void SetMaterialToAlive(int i)
    {
        foreach (var model in _skinnedMeshRenderersAlive)
        {
            model.material = _aliveMaterials[i];
        }
    }

    public void SetMaterialToDead(int i)
    {
        foreach (MeshRenderer mesh in _meshRednererDead)
        {
            // Renderer.materials hands back a copy of the array, so only slot 0 is replaced and
            // the whole array is assigned back.
            var mats = mesh.materials;
            mats[0] = _deadMaterials[i];
            mesh.materials = mats;
        }
    }
}
