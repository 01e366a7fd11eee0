/*
 * An item that plays the tracks of an inserted disk. PlayMusic picks a track, restarts a 10-second
 * countdown and sets the animator's Play flag. The AudioSource is started by PlayMusicImmediately
 * or by Tick, which, while _isPlaying is set, moves to the next track once the countdown has run
 * out and the source has stopped. PlayMusic and both stop calls notify BarManager when one exists.
 * The playing flag and track index are saved after the base data and read back together with the
 * disk found in the item container.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Gramophone : Item
{
    public SMDisk SetDisk { set { _disk = value; } }
    public SMDisk GetDisk { get { return _disk; } }

    //Index of musical track stored in disk
    public int GetIndexOfClip { get { return _indexOfClip; } }
    public bool GetIsPlaying { get { return _isPlaying; } }
    public bool SetIsPlaying { set { _isPlaying = value; } }
    public bool HasDiskInside { get { return _disk != null; } }

    [SerializeField]
    Animator _animator = null;
    [SerializeField]
    AudioSource _audioSource = null;

    Interaction _playMusic = null;
    Interaction _pickup = null;

    SMDisk _disk = null;

    GameObject _visRepres = null;
    [SerializeField]
    private Transform _visRepresParent = null;

    const string _animatorPlaying = "Play";

    int _indexOfClip = 0;
    bool _isPlaying = false;

    float _timeLeftStarting = 0;
    /// <summary>
    /// Seconds that must pass after each PlayMusic before Tick may advance to the next track.
    /// </summary>
    const float _timerStarting = 10f;

    const string _gramSplit = "<Gramophone>";


    protected override void Awake()
    {
        base.Awake();

        _playMusic = new Interaction("Play_Music", gameObject, OnPlayMusic);
        _pickup = new Interaction("Pick", typeof(PickingUpActivity), gameObject);
    }

    public override void Tick()
    {
        base.Tick();

        if (_isPlaying)
        {
            _timeLeftStarting -= Time.deltaTime;
            //Jeżeli skończy się czekanie i dysk nie jest odtwarzany
            if (_timeLeftStarting < 0 && !_audioSource.isPlaying)
            {
                // Example: on a three-track disk at index 2 the next track wraps to 0. PlayMusic
                // then resets the countdown, so the next advance waits at least another 10 seconds
                // and for the new clip to stop.
                GetNextTrack();
                PlayMusic(_indexOfClip);
                _audioSource.Play();
            }
        }
    }

    public override void GetInteractions(List<Interaction> list)
    {
        base.GetInteractions(list);

        // An "Open" interaction from the base list is removed, so only playing and picking up are
        // offered.
        var open = list.Find(x => x.Name == "Open");
        if (open != null)
            list.Remove(open);

        list.Add(_playMusic);
        list.Add(_pickup);
    }

    protected override void InitializeStored()
    {
        base.InitializeStored();
        StopPlayingMusicImmediately();
    }
    protected override void InitializeDropped()
    {
        base.InitializeDropped();
        StopPlayingMusicImmediately();
        MakeVisRepresentation(null);
        // A dropped gramophone shows no disk and starts again from the first track.
        _indexOfClip = 0;
    }

    public void PlayMusic(int indexClip = 0)
    {
        if (_disk != null)
        {
            _timeLeftStarting = _timerStarting;
            _indexOfClip = indexClip;

            // An index past the last track falls back to 0. For example, index 5 on a two-track
            // disk plays track 0.
            if (_indexOfClip > _disk.GetTrack.Length - 1)
                _indexOfClip = 0;

            _audioSource.clip = _disk.GetTrack[_indexOfClip];

            _animator.SetBool(_animatorPlaying, true);

            if(BarManager.Instance)
                BarManager.Instance.OnGramophoneStateChanged(this);
        }
    }
    public void PlayMusicImmediately(int indexClip = 0)
    {
        PlayMusic(indexClip);
        _audioSource.Play();
    }
    public void StopPlayingMusic()
    {
        // Only the animator flag changes here. _isPlaying and the AudioSource are left as they
        // are, so Tick can still advance tracks.
        _animator.SetBool(_animatorPlaying, false);

        if(BarManager.Instance)
            BarManager.Instance.OnGramophoneStateChanged(this);
    }
    public void StopPlayingMusicImmediately()
    {
        _audioSource.Stop();
        _animator.SetBool(_animatorPlaying, false);
        // Rebind resets the animator to its default state so the playing animation does not resume
        // from where it stopped.
        _animator.Rebind();
        _isPlaying = false;

        if(BarManager.Instance)
            BarManager.Instance.OnGramophoneStateChanged(this);
    }

    void OnPlayMusic()
    {
        GUIManager.Instance.OpenGramophoneWindow(this);
    }

    public void GetNextTrack()
    {
        // _disk must be set. Both step methods wrap: with three tracks, 2 steps forward to 0, and
        // 0 steps back to 2.
        _indexOfClip++;
        if (_indexOfClip > _disk.GetTrack.Length - 1)
            _indexOfClip = 0;
    }
    public void GetPrevTrack()
    {
        _indexOfClip--;
        if (_indexOfClip < 0)
            _indexOfClip = _disk.GetTrack.Length - 1;
    }
    public void ResetStartingTimer()
    {
        _timeLeftStarting = _timerStarting;
    }

    public void MakeVisRepresentation(SMDisk disk)
    {
        // Any previous copy is removed first, so a null disk simply clears the slot.
        if (_visRepres)
            Destroy(_visRepres);

        if (disk == null)
            return;


        _visRepres = GameObject.Instantiate(disk.gameObject, Vector3.zero, Quaternion.identity);
        // The disk script, physics and animator are stripped, so the copy carries only the disk's
        // visuals.
        Destroy(_visRepres.GetComponent<SMDisk>());
        Destroy(_visRepres.GetComponent<Rigidbody>());
        Destroy(_visRepres.GetComponent<Collider>());
        Destroy(_visRepres.GetComponent<Animator>());

        _visRepres.transform.SetParent(_visRepresParent);
        _visRepres.transform.localPosition = new Vector3(0, 0, 0.003f);
        _visRepres.transform.localScale = Vector3.one;
        _visRepres.transform.localRotation = Quaternion.Euler(-90, 0, 0);

        // Child scales are reset too, so scaling on the disk's children does not carry over.
        foreach (Transform item in _visRepres.transform)
        {
            item.localScale = Vector3.one;
        }
        _visRepres.SetActive(true);
    }

    public override string GiveAdditionalInfoSave()
    {
        // Example: a base string S with the gramophone playing track 2 saves as
        // S<Gramophone>True^2.
        return base.GiveAdditionalInfoSave() + _gramSplit + _isPlaying.ToString() + "^" + _indexOfClip;
    }
    public override string[] ReadAdditionaInfoFromSave(string info)
    {

        // A '&' right after the bool is also accepted as the separator, by rewriting it to '^'
        // before splitting.
        info = info.Replace("<Gramophone>False&", "<Gramophone>False^");
        info = info.Replace("<Gramophone>True&", "<Gramophone>True^");

        string[] downJump = new string[] { _gramSplit };
        string[] gramSplit = info.Split(downJump, StringSplitOptions.None);

        // The text before the marker goes to the base class. The text after it holds the flag and
        // the index.
        base.ReadAdditionaInfoFromSave(gramSplit[0]);

        string[] infoSplit = gramSplit[1].Split('^');

        //Play music
        bool isPlaying = bool.Parse(infoSplit[0]);
    
        //Index of clip
        _indexOfClip = Utils.GetInt(infoSplit[1]);

        //Playing music
        Item itemInIt = ItemContainer.GetFirstItemFromDictionary();
        // The disk is restored only when the container holds an item. Without one, a saved playing
        // state is not resumed.
        if (itemInIt)
        {
            _disk = itemInIt.GetComponent<SMDisk>();
            MakeVisRepresentation(_disk);

            if (isPlaying)
            {
                PlayMusicImmediately(_indexOfClip);
                // Set after PlayMusicImmediately so Tick keeps advancing tracks.
                _isPlaying = true;
            }
        }


        return null;
    }
}
