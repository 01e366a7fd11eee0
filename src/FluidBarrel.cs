/*
 * Models a barrel item that holds one kind of fluid at a time. It is filled and drained in
 * bucket-sized steps by the player's held bucket, by other code through FillWith and Empty, or by
 * an auto-fill activity aimed at a nearby manure container or well. Fill is a plain amount capped
 * at m_fMaxFill, and a contents type of _MAX means no contents. After each change to Fill,
 * RefreshContentsVisuals raises the contents mesh, swaps its material, updates the UI stats text
 * and sets the rigidbody mass from the fill ratio. The contents type and fill are saved as a
 * colon-separated pair.
 */
using System.Collections.Generic;
using UnityEngine;


public class FluidBarrel : Item, IInteractive {
  [SerializeField]
  GameObject  m_Contents;
  [SerializeField]
  float m_fMaxFill = 100f;
  [SerializeField]
  float m_fFillPerBucket = 1f;
  /// <summary>
  /// RefreshContentsVisuals indexes this array by (int) Fluid.Type, so its order must match the
  /// enum order.
  /// </summary>
  [Tooltip("Water,Ash,Compost,Manure, Milk")]
  [SerializeField]
  Material[] m_ContentMaterials;
  [SerializeField]
  float m_fEmptyMass = 20f; // (kg)
  [SerializeField]
  float m_fFullMass = 600; // (kg)
  [SerializeField]
  AudioClip[] m_LiquidPourSounds;
  [SerializeField]
  AudioClip[] m_PowderPourSounds;

  /// <summary>
  /// _MAX marks a barrel with no fluid type, and IsEmpty also checks for it.
  /// </summary>
  Fluid.Type  m_iCurrentContents = Fluid.Type._MAX;

  Player      m_Player;
  Renderer[] m_ContentRenderers;

  // to scale down/up according to hardness/fill levels
  float m_fTopContentsY = 0.5f;

  public float Fill { get; set; }

  protected override void Awake() {
    base.Awake();
    // The Y position of the contents object as placed in the editor is taken as the full-barrel
    // height. RefreshContentsVisuals scales it by the fill ratio.
    m_fTopContentsY = m_Contents.transform.localPosition.y;
  }

  protected override void Start() {
    base.Start();
    m_Player = Player.Instance;
  }

  /// <summary>
  /// Holding a bucket with something in it offers PourIn, and an empty bucket offers PourOut.
  /// Without a bucket, the same labels lead to spoken failure messages. DestroyAllContents and
  /// AutoFill are added after the base Item interactions.
  /// </summary>
  public override void GetInteractions( List<Interaction> list ) {
    if ((m_Player.GetComponent<BucketHoldingBehaviour>()))
    {
      if (m_Player.GetComponent<BucketHoldingBehaviour>().GetBucket().HasContents())
      {
        list.Add(new Interaction("PourIn", null, gameObject, TryToPourFromBucket));
      }
      else
      {
        list.Add(new Interaction("PourOut", null, gameObject, TryToPourToBucket));
      }
    }
    else
    {
      if (IsEmpty())
        list.Add(new Interaction("PourIn", null, gameObject, PourInFail));
      else
        list.Add(new Interaction("PourOut", null, gameObject, PourOutFail));
    }
    if ( m_iCurrentContents == Fluid.Type.Water ) {
      list.Add( new Interaction("Drink_Barrel", null, gameObject, DrinkWaterDirectly) );
    }
    base.GetInteractions( list );
    list.Add( new Interaction("DestroyAllContents", null, gameObject, DestroyAllContents) );
    list.Add( new Interaction("AutoFill", null, gameObject, TryToAutoFill) );
  }

  void TryToPourFromBucket() {
    Bucket bucket = m_Player.GetComponent<BucketHoldingBehaviour>().GetBucket();
    // Pouring in needs the barrel to be empty or to hold the bucket's fluid already. The Fill
    // check runs before adding and PourFromBucket clamps afterwards, so a barrel at 99.5 of 100
    // still accepts a pour and ends at 100.
    if ( (IsEmpty()) || (bucket.IsFilledWith(m_iCurrentContents)) ) {
      if (Fill<m_fMaxFill) {
        PourFromBucket(bucket);
      } else {
        Player.Instance.SpeakAbility.Speak("CantPourMore");
      }
    } else {
      Player.Instance.SpeakAbility.SpeakLocalized(LocalizedTexts.Get("CantMixFluids") + m_iCurrentContents,3f);
    }
  }

  void TryToPourToBucket() {
    Bucket bucket = m_Player.GetComponent<BucketHoldingBehaviour>().GetBucket();
    // The checks run in order: barrel empty, bucket holding a different fluid, bucket full. Only
    // after all three pass is one bucket's worth moved.
    if ( IsEmpty() ) {
      m_Player.SpeakAbility.Speak("BarrelEmpty");
    } else if ( (bucket.HasContents())&&(!bucket.IsFilledWith(m_iCurrentContents)) ) {
      Player.Instance.SpeakAbility.SpeakLocalized(LocalizedTexts.Get("CantMixFluids") + m_iCurrentContents,3f);
    } else if ( bucket.IsMaxFilled() ) {
      m_Player.SpeakAbility.Speak("BucketAlreadyFull");
    } else {
      PourToBucket(bucket);
    }
  }

  void PourFromBucket( Bucket b ) {
    m_iCurrentContents = b.Content;
    Fill += m_fFillPerBucket;
    if ( Fill > m_fMaxFill )  Fill = m_fMaxFill;
    RefreshContentsVisuals();
    PlayRandomPourSound(m_iCurrentContents);
    b.OnEmptied();
  }

  void PourToBucket( Bucket b ) {
    b.FillWith(m_iCurrentContents);
    // Fill is clamped at zero. Taking from a barrel with less than m_fFillPerBucket still calls
    // FillWith on the bucket and leaves the barrel at 0 with its type kept.
    Fill -= m_fFillPerBucket;
    if ( Fill < 0f )  Fill = 0f;
    RefreshContentsVisuals();
    PlayRandomPourSound(m_iCurrentContents);
  }

  /// <summary>
  /// The contents type is overwritten without comparing it to the current one; no mixing check is
  /// done here. Fill is clamped to m_fMaxFill.
  /// </summary>
  public void FillWith( Fluid.Type contents, float fAmount ) {
    m_iCurrentContents = contents;
    Fill += fAmount;
    if ( Fill > m_fMaxFill )  Fill = m_fMaxFill;
    RefreshContentsVisuals();
    PlayRandomPourSound(m_iCurrentContents);
  }

  public void Empty( float fAmount ) {
    Fill -= fAmount;
    if ( Fill < 0f )  Fill = 0f;
    RefreshContentsVisuals();
    PlayRandomPourSound(m_iCurrentContents);
  }

  void PourInFail() {
    m_Player.SpeakAbility.Speak("CannotWithoutBucket");
  }

  void PourOutFail() {
    m_Player.SpeakAbility.Speak("Require_EmptyBucket");
  }

  void DrinkWaterDirectly() {
    if ( Fill > 0f ) {
      // Each drink removes 0.2 fill units and gives 30 hydration. With the default bucket step of
      // 1, five drinks use one bucket's worth.
      Fill -= 20f/100f;
      if ( Fill < 0f )  Fill = 0f;
      RefreshContentsVisuals();
      Player.Instance.Physiology.AddHydration( 30 );
      Player.Instance.SpeakAbility.PlayDefaultDrinkSound();
    } else {
      m_Player.SpeakAbility.Speak("NoWaterHere");
    }
  }

  void DestroyAllContents() {
    Fill = 0f;
    m_iCurrentContents = Fluid.Type._MAX;
    RefreshContentsVisuals();
  }

  void TryToAutoFill() {
    BucketHoldingBehaviour playerBucket = m_Player.GetComponent<BucketHoldingBehaviour>();
    if ( playerBucket == null ) {
      Player.Instance.SpeakAbility.Speak( "Require_EmptyBucket" );
      return;
    } else {
      Bucket b = playerBucket.GetBucket();
      // Auto-fill needs a held bucket that is empty or holds the barrel's current fluid.
      if ( (b.HasContents())&&(!b.IsFilledWith(m_iCurrentContents)) ) {
        Player.Instance.SpeakAbility.Speak( "Require_EmptyBucket" );
        return;
      }
    }
    // The search stops at the first collider within 3 units that has, among its parents, either a
    // ManureContainer with Fill above zero or a Well. For each collider the manure check runs
    // before the well check. A fluid mismatch reports CantMixFluids and also ends the search.
    Collider[] hitColliders = Physics.OverlapSphere(transform.position, 3f);
      ManureContainer manure = null;
      Well well = null;
      for (int i = 0; i < hitColliders.Length; i++) {
        manure = hitColliders[i].gameObject.GetComponentInParent<ManureContainer>();
        if ((manure!=null)&&(manure.Fill>0)) {
          if ( (manure.ActualContents == m_iCurrentContents)||
               (IsEmpty()) ) {
            m_Player.ForceSetActivity(
              typeof(AutoFillBarrelActivity), manure.gameObject
            );
            PlayRandomPourSound(m_iCurrentContents);
          } else {
            Player.Instance.SpeakAbility.SpeakLocalized(LocalizedTexts.Get("CantMixFluids") + m_iCurrentContents,3f);
          }
          return;
        }
        well = hitColliders[i].gameObject.GetComponentInParent<Well>();
        if ( well != null ) {
          if ( (m_iCurrentContents == Fluid.Type.Water)||
               (IsEmpty()) ) {
            m_Player.ForceSetActivity(
              typeof(AutoFillBarrelActivity), well.gameObject
            );
            PlayRandomPourSound(m_iCurrentContents);
          } else {
            Player.Instance.SpeakAbility.SpeakLocalized(LocalizedTexts.Get("CantMixFluids") + m_iCurrentContents,3f);
          }
          return;
        }
      }
    Player.Instance.SpeakAbility.Speak( "NoAutoFillTargetInRange" );
    return;
  }

  void RefreshContentsVisuals() {
    // Renderers are cached on first use, including inactive ones, because m_Contents is
    // deactivated while the barrel is empty.
    if ( (m_ContentRenderers == null)||(m_ContentRenderers.Length==0) ) {
      m_ContentRenderers = m_Contents.GetComponentsInChildren<Renderer>(true);
    }
    if ( Fill > 0f ) {
      // With Fill 25 of 100, the text shows the fluid name and 25%, and the contents Y is set to a
      // quarter of m_fTopContentsY. CeilToInt makes a fill of 0.5 show as 1%.
      StatsForUI = " (" + LocalizedTexts.Get(""+m_iCurrentContents) +
                 " " + Mathf.CeilToInt( Fill*100f/m_fMaxFill ) +"%)";
      m_Contents.SetActive(true);
      foreach (Renderer r in m_ContentRenderers) {
        r.sharedMaterial = m_ContentMaterials[(int)m_iCurrentContents];
      }
      m_Contents.transform.localPosition = Vector3.up*m_fTopContentsY * Fill/m_fMaxFill;
    } else {
      StatsForUI = "";
      m_Contents.SetActive(false);
    }
    // With the default masses, Fill 25 of 100 gives 20 + 0.25 × 580 = 165 kg.
    Rigidbody.mass = Mathf.Lerp(m_fEmptyMass,m_fFullMass,Fill/m_fMaxFill);
  }

  void PlayRandomPourSound( Fluid.Type fluidType ) {
    // Manure, Water and Milk use the liquid clips. Any other type, including _MAX, uses the powder
    // clips. The sound plays at a random volume between 0.7 and 1 through the player's speech
    // AudioSource.
    if ((fluidType == Fluid.Type.Manure)||
      (fluidType == Fluid.Type.Water)||
      (fluidType == Fluid.Type.Milk)){ 
      Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_LiquidPourSounds[Random.Range(0, m_LiquidPourSounds.Length)],Random.Range(0.7f, 1f));
    } else {
      Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_PowderPourSounds[Random.Range(0, m_PowderPourSounds.Length)],Random.Range(0.7f, 1f));
    }
  }

  bool IsEmpty() {
    // Returns true when no fluid remains even if a type is still set, as after Empty or
    // PourToBucket drains the barrel. Such a barrel accepts any fluid next.
    return ( (Fill <= 0f)|| (m_iCurrentContents == Fluid.Type._MAX) );
  }

  public float FillLeft {
    get {
      return m_fMaxFill-Fill;
    }
  }

  public Fluid.Type ContentType {
    get {
      return m_iCurrentContents;
    }
  }

  public float FillBuckets {
    get {
      // A Fill of 2.5 with 1 unit per bucket gives 2.5 buckets.
      return Fill/m_fFillPerBucket;
    }
  }

  public override string GiveAdditionalInfoSave() {
    // The format is type:fill, e.g. "0:25" for 25 units of the enum's first type.
    return ((int)m_iCurrentContents) + ":" + Fill;
  }

  public override string[] ReadAdditionaInfoFromSave( string info ) {
    if (info.Contains(":")) {
      string[] dataString = info.Split(':');
      Fluid.Type fluidType = (Fluid.Type)int.Parse(dataString[0]);
      float fillLevel = Utils.GetFloat(dataString[1]);
      // A saved fill of zero or less leaves the barrel's current state unchanged. Visuals are
      // refreshed either way, and the method returns null.
      if ( fillLevel > 0 ) {
        m_iCurrentContents = fluidType;
        Fill = fillLevel;
      }
    }
    RefreshContentsVisuals();
    return null;
  }

}
