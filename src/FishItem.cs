/*
 * Makes a fish item bob up and down 0.03 units around a given point once TurnOnWaving is called,
 * and stops the bobbing when the item is stored.
 */
using UnityEngine;

public class FishItem : Item
{
	private float _speed = 0.8f;

	private float _diffrenceWave = 0.03f;

	private Vector3 _positionStartWave;

	private Vector3 _ceilingWave;

	private Vector3 _floorWave;

	private float _lerpValue;

	private bool _waving;

	private bool _up;

	public override void Tick()
	{
		base.Tick();
		if (_waving)
		{
			base.transform.position = Vector3.Lerp(_floorWave, _ceilingWave, _lerpValue);
			if (_up)
			{
				// The direction flips only on an exact 0 or 1, which the clamp below reaches at
				// each end.
				if (_lerpValue == 1f)
				{
					_up = false;
				}
				_lerpValue += Time.deltaTime * _speed;
			}
			else
			{
				if (_lerpValue == 0f)
				{
					_up = true;
				}
				_lerpValue -= Time.deltaTime * _speed;
			}
			_lerpValue = Mathf.Clamp(_lerpValue, 0f, 1f);
		}
	}

	public override void OnStored(Transform storageTransform)
	{
		base.OnStored(storageTransform);
		_waving = false;
	}

	public void TurnOnWaving(Vector3 pos)
	{
		_waving = true;
		_positionStartWave = pos;
		Debug.Log("Pos: " + _positionStartWave);
		_ceilingWave = (_floorWave = _positionStartWave);
		_ceilingWave.y += _diffrenceWave;
		_floorWave.y -= _diffrenceWave;
		// A random phase and a speed between 0.4 and 0.6 keep the items out of sync. One sweep
		// across the range takes about 1.7 to 2.5 seconds.
		_lerpValue = Random.Range(0f, 1f);
		_speed = Random.Range(0.4f, 0.6f);
	}
}
