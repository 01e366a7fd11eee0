/*
 * Bucket item that keeps a water flag, shows a water sprite while filled and empties into a burst
 * of spawned fluid objects when it splashes. FillUpWithWater and OnEmptied set the flag. Tick
 * mirrors the flag on the sprite and, while filled, aims the particle system along the camera's
 * forward direction, which is also the splash direction. Use reaches the base only while water is
 * inside.
 */
using System;
using System.Collections.Generic;
using MalbersAnimations;
using UnityEngine;

/// <summary>
/// Water bucket item that can be filled with water and splashed.
/// </summary>
public class BucketWater : Item
{
    #region Editor

    [SerializeField]
    private float _usableWaterAmount = 5f;

    [SerializeField] private ParticleSystem _particleSystem;
    [SerializeField] private bool _visualizeWater = false;

    #endregion

    #region Properties

    /// <summary>
    /// Splash shape: 20 fluid objects, each turned randomly within 20 degrees and launched with a
    /// force multiplier of 0.8.
    /// </summary>
    private int _fluidCount = 20;
    private float _fluidAngularSpread = 20.0f;
    private float _fluidLaunchForceMul = 0.8f;

    /// <summary>
    /// Updated only in Tick while water is inside, so a splash uses the camera direction from the
    /// last filled frame.
    /// </summary>
    private Vector3 m_vSplashDir = Vector3.forward;

    private GameObject _waterSprite;
    
    private GameObject _fluidPrefab;
    
    public override Type ItemHoldingBehaviourType => typeof(BucketWaterHoldingBehaviour);
    public bool IsWaterInside { get; private set; }
    public float UsableWaterAmount => _usableWaterAmount;
    #endregion
    #region Unity

    private void Start()
    {
        _waterSprite = MalbersAnimationsExtensions.FindGrandChild(transform, "WaterSprite").gameObject;
        _fluidPrefab = (GameObject)Resources.Load("Physics/FluidWater");
    }

    public override void Tick()
    {
        base.Tick();
        if (IsWaterInside)
        {
            _waterSprite.SetActive(true);
            
            // Just for the _particleSystem rotation
            m_vSplashDir = CameraController.Instance.transform.forward;
            _particleSystem.transform.rotation = Quaternion.LookRotation(m_vSplashDir, Vector3.up);
        }
        else
        {
            _waterSprite.SetActive(false);
        }
    }

    public override void GetInteractions(List<Interaction> list)
    {
        list.Add(new Interaction("Equip", typeof(EquippingActivity), gameObject));
    }
    
    #endregion
    

    #region Function
    public override void Use()
    {
        if (IsWaterInside == false)
            return;
        base.Use();
    }

    // Function triggered in Animation event - useShare.
    private void SplashWater()
    {
        if (IsWaterInside == false)
        {
            Debug.Log("There is no water");
            return;
        }
        
        _particleSystem.Play();
        
        // Water is cleared before any fluid is spawned, so a second splash call returns early.
        IsWaterInside = false;
        
        for (int i = 0; i < _fluidCount; i++)
        {
            // Each drop starts from the splash direction tilted upward by 0.3, then gets a random
            // turn about the bucket's up axis.
            Vector3 _fluidDir = m_vSplashDir + (Vector3.up * 0.3f);
            Utils.RandomRotateVector(ref _fluidDir, transform.up, _fluidAngularSpread);

            GameObject pFluid = GameObject.Instantiate(_fluidPrefab);
            pFluid.name = _fluidPrefab.name;
            pFluid.transform.position = transform.position;
            // Spawned half a unit back from the bucket along its own launch direction.
            pFluid.transform.position -= _fluidDir * 0.5f;

            Fluid pFluidClass = pFluid.GetComponent<Fluid>();
            
            // Launch takes the unit direction; _visualizeWater decides whether the fluid is shown.
            pFluidClass.Launch(_fluidDir.normalized, _fluidLaunchForceMul);
            pFluidClass.Show(_visualizeWater);
        }
    }

    //Function triggered in animation event playCatchBerry.
    public void FillUpWithWater()
    {
        IsWaterInside = true;
    }

    public void OnEmptied()
    {
        IsWaterInside = false;
    }
    #endregion
}
