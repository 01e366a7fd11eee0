/*
 * Plays a seven-second first-person smoking scene. StartActivity closes all windows, loads a
 * cigarette model and exhaust particles, places them at the camera, raises morale and plays a
 * match sound. Update counts down, plays a sigh after about two seconds and the exhaust after
 * about three, and ends the scene at zero. EndActivity then removes the cigarette and closes the
 * smoking window. This scene neither checks nor changes the inventory or the smoke count.
 */
using UnityEngine;
using UnityEngine.UI;

public class SmokeCigaretteSoloActivity : Activity
{
    #region Varaibles

    #region GameObject

    private GameObject _playerCigg;
    private GameObject _playerExhaust;

    #endregion

    #region CameraController

    private CameraController _cameraController;

    #endregion

    #region Transform

    private Transform _cameraTrans;

    #endregion

    #region AudioClip

    private AudioClip _audioClipSigh;

    #endregion

    #region float

    /// <summary>
    /// Countdown in seconds; the thresholds 5, 4 and 0 in Update time the sigh, the exhaust and the
    /// end.
    /// </summary>
    [SerializeField] private float _timeLeftEnd = 7;

    #endregion

    #region bool

    /// <summary>
    /// These flags keep each one-shot effect from firing again on later frames.
    /// </summary>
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

        SaveFileManager.Instance.GetItemDataByString("Cigarette");

        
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
        // Placed 0.07 in front of and 0.03 below the camera, facing its forward; it is not
        // parented, so it stays where the player lit up.
        _playerExhaust.transform.position =
            _cameraTrans.position + _cameraTrans.forward * 0.07f - _cameraTrans.up * 0.03f;
        _playerExhaust.transform.forward = _cameraTrans.forward;

        // Parented to the camera so the cigarette stays in view, on the layer used for the player
        // imitation.
        _playerCigg = Instantiate(cigModel, _cameraTrans);
        _playerCigg.layer = Helpers.ImitationOfPlayer_Layer;

        Physiology.OnMoraleConsumed(10f);
        Player.Instance.AdditionalAudioSource.GetAudioSource.PlayOneShot(
            SaveFileManager.Instance.LoadAssetsFromResource.GetAudioClip("Matches_Light_1", "Activities"));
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

        if (_playerCigg)
        {
            Destroy(_playerCigg);
        }

        // Destroy is deferred, so the window still closes on the next line.
        Destroy(this);
        GUIManager.Instance.GUISmokeCigarette.Close();
    }

    #endregion
}
