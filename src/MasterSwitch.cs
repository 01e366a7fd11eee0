/*
 * A lever that mirrors the on/off state of the PlotArea found by a downward raycast on the UI
 * layer in Awake. Player interactions flip that state, play particles and sounds, and write the
 * state back to the plot area. Every 20 to 99 frames the switch re-reads the plot area's state.
 * Each frame the handle eases between -60 and 60 degrees, taking about a second for a full swing.
 */
using System.Collections.Generic;
using UnityEngine;

public class MasterSwitch : MonoBehaviour, IInteractive
{
	/// <summary>
	/// Frame interval for re-syncing with the plot area; it starts at 50 and is re-rolled after
	/// each sync.
	/// </summary>
	private int _randomFrame = 50;

	[SerializeField]
	private AudioSource _audioSource;

	[SerializeField]
	private ParticleSystem _particleSystem;

	[SerializeField]
	private AudioClip _clip;

	[SerializeField]
	private AudioClip _sparksAudio;

	[SerializeField]
	private GameObject _handle;

	private Interaction _interactionON;

	private Interaction _interactionOFF;

	private PlotArea _plotArea;

	private float _lerpValue;

	private const float _angle = 60f;

	private bool _turnedOn;

	private void Awake()
	{
		_interactionON = new Interaction("TurnON", base.gameObject, ChangeByPlayerON);
		_interactionOFF = new Interaction("TurnOFF", base.gameObject, ChangeByPlayerOFF);
		LayerMask mask = LayerMask.GetMask("UI");
		// Without a hit, _plotArea stays null, so the switch neither syncs from nor writes to any
		// plot area.
		if (Physics.Raycast(new Ray(base.transform.position, Vector3.down), out var hitInfo, 300f, mask))
		{
			GameObject hitObject = hitInfo.collider.gameObject;
			_plotArea = hitObject.GetComponent<PlotArea>();
			SyncToPlotArea();
		}
	}

	private void Update()
	{
		if (Time.frameCount % _randomFrame == 0)
		{
			_randomFrame = Random.Range(20, 100);
			SyncToPlotArea();
		}
		if (_turnedOn)
		{
			_lerpValue += Time.deltaTime;
		}
		else
		{
			_lerpValue -= Time.deltaTime;
		}
		_lerpValue = Mathf.Clamp01(_lerpValue);
		// A lerp value of 0 gives -60 degrees (off) and 1 gives +60 (on); e.g. half a second after
		// switching on from rest, the handle is at 0.
		_handle.transform.localRotation = Quaternion.Lerp(Quaternion.Euler(-_angle, 0f, 0f), Quaternion.Euler(_angle, 0f, 0f), _lerpValue);
	}

	public void GetInteractions(List<Interaction> list)
	{
		if (_turnedOn)
		{
			list.Add(_interactionOFF);
		}
		else
		{
			list.Add(_interactionON);
		}
	}

	private void ChangeByPlayerON()
	{
		TurnOn();
		_particleSystem.Play();
		Player.Instance.AdditionalAudioSource.GetAudioSource.PlayOneShot(_clip);
		Player.Instance.AdditionalAudioSource.GetAudioSource.PlayOneShot(_sparksAudio);
		if (_plotArea != null)
		{
			_plotArea.SetTurnedOnByMasterSwitch = true;
		}
	}

	private void ChangeByPlayerOFF()
	{
		TurnOff();
		_particleSystem.Play();
		Player.Instance.AdditionalAudioSource.GetAudioSource.PlayOneShot(_clip);
		Player.Instance.AdditionalAudioSource.GetAudioSource.PlayOneShot(_sparksAudio);
		if (_plotArea != null)
		{
			_plotArea.SetTurnedOnByMasterSwitch = false;
		}
	}

	private void TurnOn()
	{
		_turnedOn = true;
		_audioSource.enabled = true;
	}

	private void TurnOff()
	{
		_turnedOn = false;
		_audioSource.enabled = false;
	}

	private void SyncToPlotArea()
	{
		if (_plotArea != null)
		{
			if (_plotArea.TurnedOnByMasterSwitch)
			{
				TurnOn();
			}
			else
			{
				TurnOff();
			}
		}
	}
}
