/*
 * Handles a dung item. While it is not STATIC, hitting an NPC or an animal dirties them and
 * destroys it, while hitting a surface in m_StickLayerMask splashes and turns it STATIC. Its
 * trigger makes a stepping player speak and splash, and adds dirt to animals passing through.
 * Destroying it spawns a splash effect unless the application is quitting or effects are disabled.
 * Each state reshapes the model.
 */
using UnityEngine;

public class Gunk : Item 
{
    [SerializeField]
    private GameObject m_SplashFX;
    [SerializeField]
    private AudioClip[] m_acSplashSounds;

    [Tooltip("After collision with those layers will turn to sticky mode")]
    [SerializeField]
    private LayerMask m_StickLayerMask;

    [SerializeField]
    private Transform m_tModel;

    public bool DisableAudioAndParticles = false;

    public override void OnDestroy()
    {
        //Make it not break ai logic stored at scene save
        if (QuitManager.GetIsApplicationQuitting)
            return;

        if (DisableAudioAndParticles == false)
        {
            GameObject splashFX = GameObject.Instantiate(m_SplashFX);
            splashFX.transform.position = transform.position;

            // While a save is loading, only the effect is spawned, with no sound.
            if (!SaveFileManager.IsLoading)
                splashFX.GetComponent<AudioSource>().PlayOneShot(m_acSplashSounds[Random.Range(0, m_acSplashSounds.Length)]);
        }

        base.OnDestroy();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (SaveFileManager.IsLoading)
            return;

        Player player = other.GetComponent<Player>();
        if (player != null)
        {
            // The integer Random.Range excludes its maximum, so this picks GunkStep_1 to
            // GunkStep_3.
            player.SpeakAbility.Speak("GunkStep_" + Random.Range(1,4));
            player.SpeakAbility.GetAudioSource().PlayOneShot(m_acSplashSounds[Random.Range(0,m_acSplashSounds.Length)]);
        }

        // Checks the collider first, then its parents, so child colliders count. Colliders named
        // "Track" are skipped. Each entry adds 10 dirt.
        AIAnimal2_0 animal = other.GetComponent<AIAnimal2_0>();
        if(animal == null)
        {
            animal = other.GetComponentInParent<AIAnimal2_0>();
        }

        if (animal != null && other.transform.name != "Track")
            animal.SetDirtByDung = animal.Dirt + 10;
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Only gunk that is not STATIC reacts, so once it has stuck, further collisions do
        // nothing. An NPC or animal hit destroys it, and OnDestroy then spawns the splash.
        if (CurrentItemState != ItemState.STATIC)
        {
            AINPC NPC = collision.collider.GetComponent<AINPC>();
            if (NPC)
            {
                NPC.OnFluidContact(Fluid.Type.Manure);
                Destroy(gameObject);
                return;
            }

            AIAnimal2_0 animal = collision.collider.GetComponent<AIAnimal2_0>();
            if(animal==null)
            {
                animal = collision.collider.GetComponentInParent<AIAnimal2_0>();
            }

            if (animal != null)
            {
                animal.SetDirtByDung = animal.Dirt + 25;
                Destroy(gameObject);
                return;
            }

            if (Utils.IsInLayerMask(collision.collider.gameObject.layer, m_StickLayerMask))
            {
                GameObject splashFX = GameObject.Instantiate(m_SplashFX);
                splashFX.transform.position = transform.position;
                splashFX.transform.forward = collision.contacts[0].normal;

                if (!SaveFileManager.IsLoading)
                    splashFX.GetComponent<AudioSource>().PlayOneShot(m_acSplashSounds[Random.Range(0,m_acSplashSounds.Length)]);

                // Faces along the contact normal with a random spin about it, then becomes STATIC,
                // which flattens the model.
                transform.forward = collision.contacts[0].normal;
                transform.Rotate(collision.contacts[0].normal, Random.Range(0f, 360f), Space.World);
                Initialize(ItemState.STATIC);
            } 
        }
    }

    protected override void InitializeStatic()
    {
        base.InitializeStatic();
        // Static: the model is flattened to a depth of 0.5 and moved 0.15 back. InitializeDropped
        // restores the unit scale and zero offset.
        m_tModel.localScale = new Vector3(1.2f, 1.2f, 0.5f);
        m_tModel.localPosition = Vector3.back * 0.15f;
    }

    protected override void InitializeDropped()
    {
        base.InitializeDropped();
        m_tModel.localScale = new Vector3(1f, 1f, 1f);
        m_tModel.localPosition = Vector3.zero;
    }
}
