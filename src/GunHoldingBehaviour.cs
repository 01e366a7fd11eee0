/*
 * Sets up gun play while held: Initialize switches the camera to the GunFPP profile and enables
 * the crosshair, and Update handles reload, feeds spread, aiming and magazine count to the
 * crosshair, then advances recoil. ChangeToRecoilMode picks a target rotation and a duration, and
 * UpdateRecoil moves the camera toward it over that time. OnDestroy resets the camera profile and
 * hides the crosshair when fewer than two gun behaviours are found.
 */
using UnityEngine;

public class GunHoldingBehaviour : ItemHoldingBehaviour
{
	private GUICrosshairGun _guiCrosshairGun;

	private CameraController _cameraController;

	private Gun _gun;

	private float _maxTimeRecoil;

	private const float _recoilMovementSpeed = 30f;

	/// <summary>
	/// Negative means no recoil is running, so UpdateRecoil returns at once.
	/// </summary>
	private float _recoilTimeleft = -1f;

	private Vector2 _recoilChangeRot = Vector2.zero;

	public Gun GetGun => _gun;

	public override void Initialize(Item item)
	{
		base.Initialize(item);
		_guiCrosshairGun = GUIManager.Instance.GUICrosshairGun;
		_gun = item.GetComponent<Gun>();
		_cameraController = CameraController.Instance;
		RefreshGunCamera();
	}

	public void RefreshGunCamera()
	{
		CameraProfile cameraProfile = Resources.Load<CameraProfile>("CameraProfiles/GunFPP");
		_cameraController.OverrideProfile(cameraProfile);
		_guiCrosshairGun.EnableCrosshair(true);
	}

	public override void Update()
	{
		base.Update();
		if (Input.GetKeyDown(KeyCode.R) || ControllerSupport.Instance.IsButtonDown(ControllerSupport.Button.Gamepad_B.ToString()))
		{
			_gun.TryReload();
		}
		_gun.CalculateSpread();
		_guiCrosshairGun.SetSpread(_gun.GetSpread);
		_guiCrosshairGun.SetAlphaDependOnAiming(_gun.IsAiming);
		_guiCrosshairGun.SetNumberOfBullets(_gun.GetNumberOfBulletsInMagazine);
		UpdateRecoil();
	}

	public void ChangeToRecoilMode(float recoil)
	{
		Vector2 targetRot = new Vector2(_cameraController.RotX, _cameraController.RotY);
		// With recoil 5 the pitch kick lies between -5 and -4, the yaw kick within ±2, and the
		// recoil lasts 0.5 s.
		float pitchKick = 0f - Random.Range(recoil * 0.8f, recoil);
		float yawRange = recoil * 0.4f;
		float yawKick = Random.Range(0f - yawRange, yawRange);
		targetRot += new Vector2(pitchKick, yawKick);
		_recoilChangeRot = targetRot;
		_recoilTimeleft = recoil / 10f;
		_maxTimeRecoil = _recoilTimeleft;
	}

	private void UpdateRecoil()
	{
		if (_recoilTimeleft < 0f)
		{
			return;
		}
		_recoilTimeleft -= Time.deltaTime;
		if (!(_recoilTimeleft < 0f))
		{
			// Progress runs from 0 at the start to 1 at the end and picks the point on the gun's
			// recoil curve.
			float progress = _recoilTimeleft / _maxTimeRecoil;
			progress = Mathf.Clamp01(1f - progress);
			float curveValue = _gun.GetRecoilCurve.Evaluate(progress);
			Vector2 current = new Vector2(_cameraController.RotX, _cameraController.RotY);
			// Step is 30 per second scaled by the curve value, so the curve sets how fast the
			// camera nears the target.
			current = Vector2.MoveTowards(current, _recoilChangeRot, Time.deltaTime * _recoilMovementSpeed * curveValue);
			_cameraController.SetRotation(current.x, current.y);
		}
	}

	private void OnDestroy()
	{
		if (!QuitManager.GetIsApplicationQuitting && GetComponents<GunHoldingBehaviour>().Length < 2)
		{
			_cameraController.OverrideProfile(null);
			_guiCrosshairGun.EnableCrosshair(false);
		}
	}
}
