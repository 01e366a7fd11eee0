/*
 * Drives a held saw. Use looks at what the camera aims at, or its parents, for a WoodworkItem, and
 * when a specific DLC is available also for a FurnishingItem, storing each as a target.
 * OnSawStrike then hits the woodwork target once and clears it, hands a furnishing target that can
 * be disassembled to the player's HandsawHoldingBehaviour, and stops the chip particles. The up
 * and down sound methods play a random clip at a random pitch only while some target is stored,
 * and the up stroke also starts the particles.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Handsaw : Item
{
    #region INSPECTOR_FIELDS
    [SerializeField]
    private AudioClip[] m_UpSounds = null;
    [SerializeField]
    private AudioClip[] m_DownSounds = null;
    [SerializeField]
    private LayerMask m_iLayerMask;

    [SerializeField]
    private AudioSource _audioSource = null;

    [SerializeField]
    ParticleSystem m_psHitChopsFX = null;
    #endregion

    WoodworkItem            m_WI                = null;
    FurnishingItem          m_FI                = null;
    private HandsawHoldingBehaviour _sawHoldingBehaviour;

    private float _radius = 0.5f;

    public override System.Type ItemHoldingBehaviourType
    {
        get
        {
            return typeof(HandsawHoldingBehaviour);
        }
    }

    public override void Use()
    {
        // Only activate if we're not already destroying something.
        if (m_WI != null)
        {
            return;
        }

        m_WI = CheckForTarget();
        if (m_WI != null)
        {
            base.Use();
            ShouldUseDamage = true;
        }

        if (DLCManager.Instance.IsDLCAvailable(DLCManager.DLCID.DLC_1_PimpMyCottage))
        {
            // Looked up independently of the woodwork target; OnSawStrike does not clear m_FI, so
            // it persists until a later Use reassigns it.
            m_FI = CheckForFurnishingTarget();
            base.Use();
        }
    }

    private WoodworkItem CheckForTarget()
    {
        if (CameraController.Instance.AimedAt)
        {
            WoodworkItem wi = CameraController.Instance.AimedAt.GetComponent<WoodworkItem>();
            if (wi == null)
            {
                // Falls back to parents so aiming at a child collider of the piece still finds it.
                wi = CameraController.Instance.AimedAt.GetComponentInParent<WoodworkItem>();
            }
            return wi;
        }
        return null;
    }

    private FurnishingItem CheckForFurnishingTarget()
    {
        if (CameraController.Instance.AimedAt)
        {
            FurnishingItem fi = CameraController.Instance.AimedAt.GetComponent<FurnishingItem>();
            if (fi == null)
            {
                fi = CameraController.Instance.AimedAt.GetComponentInParent<FurnishingItem>();
            }
            return fi;
        }
        return null;
    }

    #region OBJECT_FUNCTIONS

    public void OnSawStrike()
    {
        if (m_WI != null)
        {
            m_WI.OnStruckWithItem(this);
            m_WI = null;
        }

        if (m_FI != null && m_FI.CanBeDisassembled)
        {
            _sawHoldingBehaviour = Player.Instance.GetComponent<HandsawHoldingBehaviour>();
            if (_sawHoldingBehaviour)
            {
                _sawHoldingBehaviour.OnGameObjectStruck(m_FI.gameObject);
            }
        }

        m_psHitChopsFX.Stop();
    }

    private void PlayRandomSound_Up()
    {
        if (m_WI == null && m_FI == null)
        {
            return;
        }

        // Random.Range with int arguments excludes the upper bound, so any clip index is valid;
        // pitch varies within 20 percent of normal.
        int id = UnityEngine.Random.Range(0, m_UpSounds.Length);
        float pitch = UnityEngine.Random.Range(0.8f, 1.2f);

        _audioSource.clip = m_UpSounds[id];
        _audioSource.pitch = pitch;
        _audioSource.Play();

        m_psHitChopsFX.Play();
    }

    private void PlayRandomSound_Down()
    {
        if (m_WI == null && m_FI == null)
        {
            return;
        }

        // Same selection as the up stroke but without starting the particles.
        int id = UnityEngine.Random.Range(0, m_DownSounds.Length);
        float pitch = UnityEngine.Random.Range(0.8f, 1.2f);

        _audioSource.clip = m_DownSounds[id];
        _audioSource.pitch = pitch;
        _audioSource.Play();
    }

    #endregion
}
