/*
 * Runs the same timed smoking scene as the solo version, shared with an NPC target. StartActivity
 * first refuses with a spoken line when the NPC does not smoke, the player has smoked more than
 * three, or the player holds no cigarette. Otherwise it takes one cigarette, spawns the player's
 * and the NPC's cigarettes, bumps the smoke count, raises morale and reports a quest event. Update
 * times the sigh, exhaust and end, and EndActivity removes both cigarettes and resets the NPC's
 * face.
 */
using UnityEngine;
using UnityEngine.UI;

public class SmokeCigaretteWithNPCActivity : Activity
{
    #region Varaibles

    #region GameObject

    private GameObject _playerCigg;
    private GameObject _playerExhaust;
    private GameObject _npcCigg;

    #endregion

    #region CameraController

    private CameraController _cameraController;

    #endregion

    #region Transform

    private Transform _cameraTrans;

    #endregion

    #region AINPC

    private AINPC _npc;

    #endregion

    #region AudioClip

    private AudioClip _audioClipSigh;

    #endregion

    #region float

    [SerializeField] private float _timeLeftEnd = 7;

    #endregion

    #region bool

    private bool _exhaustDone;
    private bool _sighDone;

    #endregion

    #endregion

    /// <summary>
    ///     Begins interaction
    /// </summary>
    /// <param name="interaction">Will be smoking</param>
    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);

        ItemData cig = SaveFileManager.Instance.GetItemDataByString("Cigarette");

        _npc = interaction.InteractionTarget.GetComponent<AINPC>();

        //check for conditions
        if (!_npc.LikeSmoke)
        {
            _npc.SpeakAblity.Speak(LocalizedTexts.Get("NPC_doesnt_smoke"));

            // Early exits call EndActivity before any cigarette exists, so its null check skips
            // destruction, but the NPC face reset still runs.
            EndActivity();

            return;
        }

        // Counts 0 to 3 pass, so at most four cigarettes get past this check.
        if (Player.Instance.GetHowManyCigaretteSmoked > 3)
        {
            _npc.SpeakAblity.Speak(LocalizedTexts.Get("Cant_smoke_more"));

            EndActivity();

            return;
        }

        if (!Player.Instance.Inventory.Contains(cig, 1))
        {
            _npc.SpeakAblity.Speak(LocalizedTexts.Get("NPC_no_cigarette"));

            EndActivity();

            return;
        }

        // The item is removed only after all three checks pass.
        Player.Instance.Inventory.RemoveItem(cig, 1);

        
        GUIManager.Instance.CloseAllWindows();

        //set values
        GUIManager.Instance.GUISmokeCigarette.MakeBlackIn(false);

        //get prefabs
        GameObject cigModel = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("CigaretteModelActivity", "Other");
        GameObject exhPSPrefab = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("SmokeParticleExhaust", "Other"); 
        _audioClipSigh = SaveFileManager.Instance.LoadAssetsFromResource.GetAudioClipFromOther("Sigh_Male_3");

        //get transform variables
        _cameraTrans = CameraController.Instance.transform;
        _cameraController = CameraController.Instance; 

        _playerExhaust = Instantiate(exhPSPrefab);
        _playerExhaust.transform.position =
            _cameraTrans.position + _cameraTrans.forward * 0.07f - _cameraTrans.up * 0.03f;
        _playerExhaust.transform.forward = _cameraTrans.forward;

        _playerCigg = Instantiate(cigModel, _cameraTrans);
        _playerCigg.layer = Helpers.ImitationOfPlayer_Layer;
        _npcCigg = Instantiate(cigModel);
        // Scaled to 0.7 with its animator off, so it stays still at the NPC's smoke point.
        _npcCigg.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
        _npcCigg.GetComponent<Animator>().enabled = false;
        _npcCigg.transform.parent = _npc.SmokePlace;
        _npcCigg.transform.localPosition = Vector3.zero;
        // Faces the NPC's forward, then tilts 20 degrees about local x and 30 degrees about local
        // y.
        _npcCigg.transform.forward = interaction.InteractionTarget.transform.forward;
        _npcCigg.transform.Rotate(new Vector3(20, 30, 0), Space.Self);
        _npc.OnSmokeWithPlayer();

        

        Physiology.OnMoraleConsumed(10);
        // This counter is read by the limit check above on later runs.
        Player.Instance.SetHowManyCigaretteSmoked = Player.Instance.GetHowManyCigaretteSmoked + 1;
        SmokeCigaretteWithNPCPreset smokeCigaretteWithNpcPreset;
        // The light-up sound plays only when the preset is a SmokeCigaretteWithNPCPreset.
        if((smokeCigaretteWithNpcPreset = ActivityPreset as SmokeCigaretteWithNPCPreset) != null)
        {
            Player.Instance.AdditionalAudioSource.GetAudioSource.PlayOneShot(smokeCigaretteWithNpcPreset.LightUpAudio);
        }
        _npc.MakeSmokeFace();

        // The quest event carries the NPC's name.
        QuestManager.Instance.OnQuestEvent(Quest.Event.CigaretteSmokedWithNPC, _npc.GetMyActualName());
    }


    #region Update & end

    /// <summary>
    ///     Main loop
    /// </summary>
    private void Update()
    {
        _timeLeftEnd -= Time.deltaTime;

        // spawn smoke effect and play sigh
        if (!_exhaustDone && _timeLeftEnd < 4)
        {
            // Starts the exhaust placed in front of the camera in StartActivity.
            _exhaustDone = true;
            _playerExhaust.GetComponent<ParticleSystem>().Play();
        }

        if (!_sighDone && _timeLeftEnd < 5)
        {
            _sighDone = true;
            Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(_audioClipSigh);
        }

        //end
        if (_timeLeftEnd < 0)
        {
            EndActivity();
        }
    }

    /// <summary>
    ///     Ends interaction
    /// </summary>
    public override void EndActivity()
    {
        base.EndActivity();

        // _playerCigg is created in the same step as _npcCigg, so checking it covers both.
        if (_playerCigg)
        {
            Destroy(_playerCigg);
            Destroy(_npcCigg);
        }

        // Destroy is deferred, so the window close and face reset below still run.
        Destroy(this);
        GUIManager.Instance.GUISmokeCigarette.Close();

        // Runs on every exit, including the refusal paths.
        _npc.ReturnToNoSmokeFace();
    }

    #endregion
}
