/*
 * Drives a hooked fish that swims around while a fishing rod fights it. A non-bag fish first fades
 * in on an instanced material and then switches to opaque. After that, Update calls FishMovement
 * every frame. FishMovement probes the surroundings with raycasts to pick destinations and random
 * target speeds. It trades strength against the rod's pull, and it steers toward the player when
 * the pull wins. Hook must be set before Start, and Player.Instance must exist, because both
 * supply state that every movement frame reads.
 */
using System.Collections.Generic;
using UnityEngine;

public class Fish : MonoBehaviour
{
	/// <summary>
	/// Switches a Standard-shader material between blend modes by setting the blend factors, depth
	/// writing, alpha keywords and render queue together.
	/// </summary>
	public static class StandardShaderUtils
	{
		public enum BlendMode
		{
			Opaque,
			Cutout,
			Fade,
			Transparent
		}

		public static void ChangeRenderMode(Material standardShaderMaterial, BlendMode blendMode)
		{
			switch (blendMode)
			{
			case BlendMode.Opaque:
				standardShaderMaterial.SetInt("_SrcBlend", 1);
				standardShaderMaterial.SetInt("_DstBlend", 0);
				standardShaderMaterial.SetInt("_ZWrite", 1);
				standardShaderMaterial.DisableKeyword("_ALPHATEST_ON");
				standardShaderMaterial.DisableKeyword("_ALPHABLEND_ON");
				standardShaderMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
				// A queue of -1 hands the render queue back to the shader's own default.
				standardShaderMaterial.renderQueue = -1;
				break;
			case BlendMode.Cutout:
				standardShaderMaterial.SetInt("_SrcBlend", 1);
				standardShaderMaterial.SetInt("_DstBlend", 0);
				standardShaderMaterial.SetInt("_ZWrite", 1);
				standardShaderMaterial.EnableKeyword("_ALPHATEST_ON");
				standardShaderMaterial.DisableKeyword("_ALPHABLEND_ON");
				standardShaderMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
				standardShaderMaterial.renderQueue = 2450;
				break;
			// Fade and Transparent differ only in the source blend factor and in which alpha
			// keyword they enable. Both turn off depth writing and use queue 3000.
			case BlendMode.Fade:
				standardShaderMaterial.SetInt("_SrcBlend", 5);
				standardShaderMaterial.SetInt("_DstBlend", 10);
				standardShaderMaterial.SetInt("_ZWrite", 0);
				standardShaderMaterial.DisableKeyword("_ALPHATEST_ON");
				standardShaderMaterial.EnableKeyword("_ALPHABLEND_ON");
				standardShaderMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
				standardShaderMaterial.renderQueue = 3000;
				break;
			case BlendMode.Transparent:
				standardShaderMaterial.SetInt("_SrcBlend", 1);
				standardShaderMaterial.SetInt("_DstBlend", 10);
				standardShaderMaterial.SetInt("_ZWrite", 0);
				standardShaderMaterial.DisableKeyword("_ALPHATEST_ON");
				standardShaderMaterial.DisableKeyword("_ALPHABLEND_ON");
				standardShaderMaterial.EnableKeyword("_ALPHAPREMULTIPLY_ON");
				standardShaderMaterial.renderQueue = 3000;
				break;
			}
		}
	}

	public enum SizeOfFishType
	{
		Small,
		Medium,
		Big,
		Bag
	}

	[SerializeField]
	private SkinnedMeshRenderer _skinnedMeshRenderer;

	[SerializeField]
	private ItemData _itemData;

	private FishingRod _fishingRod;

	private Material _handlerMaterial;

	private Player _player;

	private const float _speedAlpha = 1f;

	private float _alphaValue;

	/// <summary>
	/// Forty probe points around the fish, refilled by FindPositionToGo. They serve both as
	/// candidate destinations and as obstacles that block movement.
	/// </summary>
	private Vector3[] _positionsSwim = new Vector3[40];

	private Vector3 _positionToGo = Vector3.zero;

	[Header("Velocity")]
	[SerializeField]
	private float _velocityCeiling = 4f;

	[SerializeField]
	private float _velocityFloor = 2f;

	private Vector3 _posLastFrame = Vector3.zero;

	[SerializeField]
	private float _howMuchMeat = 2f;

	[SerializeField]
	private float _maxStrength = 3f;

	private float _strength;

	private bool _strengthReduced = false;

	private const float _strengthMultiRecovery = 0.3f;

	private float _finalStrenthRecovery;

	private bool _startAlpha = true;

	private float _timeLeftCheckDirection;

	private float _timeLeftChangeVelocity;

	private const float _additionalVelocityWeakFish = 2f;

	/// <summary>
	/// Origin offset for the probe rays and debug lines. A bag fish raises it by a further 0.73, to
	/// 0.83.
	/// </summary>
	private Vector3 _heightRaycastOffset { get; set; } = new Vector3(0f, 0.1f, 0f);


	[SerializeField]
	private SizeOfFishType _sizeOfFish;

	private Vector3 _currentMovementDirection = Vector3.zero;

	private Vector3 _desireDirecetion = Vector3.zero;

	public ItemData ItemData => _itemData;

	public Hook Hook { get; set; }

	public float CurrentVelocity { get; set; }

	public float MaxFishVelocity => 4f;

	public float HowMuchMeat => _howMuchMeat;

	public float DotPullDirection { get; private set; }

	public float TargetVelocity { get; private set; }

	public SizeOfFishType GetSizeOfFish => _sizeOfFish;

	private void Awake()
	{
		// A non-bag fish gets an instanced material that starts fully transparent, so Update can
		// fade it in. A bag fish skips the fade and starts moving on its first frame.
		if (_sizeOfFish != SizeOfFishType.Bag)
		{
			_handlerMaterial = _skinnedMeshRenderer.material;
			_handlerMaterial.SetColor("_Color", new Color(1f, 1f, 1f, 0f));
			StandardShaderUtils.ChangeRenderMode(_handlerMaterial, StandardShaderUtils.BlendMode.Transparent);
			_skinnedMeshRenderer.material = _handlerMaterial;
			// Keeps the quarter strength if ReduceStrength has already run.
			if (!_strengthReduced)
			{
				_strength = _maxStrength;
			}
			// Strength regained per second while the rod is not pulling. For example, a max
			// strength of 3 gives 0.9.
			_finalStrenthRecovery = _maxStrength * _strengthMultiRecovery;
		}
		else
		{
			_startAlpha = false;
			_heightRaycastOffset += new Vector3(0f, 0.73f, 0f);
		}
	}

	private void Start()
	{
		_player = Player.Instance;
		// The rod is read through Hook, so Hook has to be assigned before Start runs.
		_fishingRod = Hook.FishingRod;
	}

	private void Update()
	{
		// This is the distance moved since the last frame, so it is measured per frame, not per
		// second.
		CurrentVelocity = Vector3.Distance(_posLastFrame, base.transform.position);
		_posLastFrame = base.transform.position;
		if (_velocityCeiling > MaxFishVelocity)
		{
			Debug.LogWarning(base.transform.name + " fish _velocityCeiling is too high");
		}
		if (_startAlpha)
		{
			// Alpha rises by one per second, so the fade takes about a second. At full opacity the
			// material goes opaque and movement starts on the next frame.
			_alphaValue += Time.deltaTime * _speedAlpha;
			_alphaValue = Mathf.Clamp(_alphaValue, 0f, 1f);
			if (_alphaValue >= 1f)
			{
				_startAlpha = false;
				StandardShaderUtils.ChangeRenderMode(_handlerMaterial, StandardShaderUtils.BlendMode.Opaque);
			}
			_handlerMaterial = _skinnedMeshRenderer.material;
			_handlerMaterial.SetColor("_Color", new Color(1f, 1f, 1f, _alphaValue));
		}
		else
		{
			FishMovement();
		}
	}

	public void ReduceStrength()
	{
		// Sets strength to a quarter of the maximum, for example 0.75 out of 3, which also
		// quarters the speed factor in FishMovement.
		_strength = _maxStrength / 4f;
		_strengthReduced = true;
	}

	private void FishMovement()
	{
		_timeLeftCheckDirection -= Time.deltaTime;
		_timeLeftChangeVelocity -= Time.deltaTime;
		Vector3 directionToTarget = (_positionToGo - base.transform.position).normalized;
		Quaternion targetRotation = Quaternion.LookRotation(directionToTarget, Vector3.up);
		// Turns toward the current destination at up to 100 degrees per second, even on frames
		// when the fish does not move.
		base.transform.rotation = Quaternion.RotateTowards(base.transform.rotation, targetRotation, Time.deltaTime * 100f);
		// Both timers start at zero, so the first movement frame picks a destination and a target
		// speed. After that, a new destination comes every 5 to 6 seconds and a new speed every 1
		// to 3 seconds.
		if (_timeLeftCheckDirection < 0f)
		{
			_positionToGo = FindPositionToGo();
			_timeLeftCheckDirection = Random.Range(5f, 6f);
		}
		if (_timeLeftChangeVelocity < 0f)
		{
			_timeLeftChangeVelocity = Random.Range(1f, 3f);
			TargetVelocity = Random.Range(_velocityFloor, _velocityCeiling);
		}
		Vector3 playerPosition = _player.transform.position;
		playerPosition[1] = base.transform.position.y;
		Vector3 directionToPlayer = (playerPosition - base.transform.position).normalized;
		List<Vector3> nearbyPoints = new List<Vector3>();
		// Probe points within 1.5 units count as nearby. If any of them lies ahead of the current
		// movement direction, the fish stays in place this frame.
		foreach (Vector3 swimPosition in _positionsSwim)
		{
			if (Vector3.Distance(base.transform.position, swimPosition) < 1.5f)
			{
				nearbyPoints.Add(swimPosition);
			}
		}
		bool isPathClear = true;
		foreach (Vector3 nearbyPoint in nearbyPoints)
		{
			Vector3 directionToObstacle = (nearbyPoint - base.transform.position).normalized;
			if (Vector3.Dot(_currentMovementDirection, directionToObstacle) > 0f)
			{
				isPathClear = false;
				break;
			}
		}
		// Speed scales with the remaining strength. For example, a target of 3 at strength 1.5 out
		// of 3 gives 1.5, and while the rod pulls, its Strength is subtracted from that.
		float speed = TargetVelocity * (_strength / _maxStrength);
		_desireDirecetion = (_positionToGo - base.transform.position).normalized;
		float desireAlignment = Vector3.Dot(_desireDirecetion, _currentMovementDirection);
		_strength = Mathf.Clamp(_strength, 0f, _maxStrength);
		if (_fishingRod.Pull)
		{
			speed -= _fishingRod.Strength;
			// Strength drains faster the more the movement lines up with, or directly against, the
			// destination, because the dot product is taken as an absolute value. The clamp runs
			// before this change, so _strength can stay outside 0 to max until the next frame.
			_strength -= Time.deltaTime * _fishingRod.Strength * Mathf.Abs(desireAlignment);
		}
		else
		{
			_strength += Time.deltaTime * _finalStrenthRecovery;
		}
		if (speed < 0f)
		{
			// When the pull outweighs the fish, it moves along the direction from itself toward
			// the player, turned 40 degrees per unit of side pull. The speed is |speed + 2|, e.g.
			// speed -1 gives 1.
			speed = Mathf.Abs(speed + _additionalVelocityWeakFish);
			directionToPlayer = Quaternion.Euler(0f, -40f * _fishingRod.SideCurrentPull, 0f) * directionToPlayer;
			_currentMovementDirection = directionToPlayer;
		}
		else
		{
			_currentMovementDirection = _desireDirecetion;
		}
		// This is 1 when the destination lies straight toward the player and -1 when it lies
		// straight away.
		DotPullDirection = Vector3.Dot(directionToPlayer, _desireDirecetion);
		if (isPathClear)
		{
			base.transform.position += _currentMovementDirection * Time.deltaTime * speed;
		}
		// Scene-view debug lines: red to each probe point, white along the movement direction.
		foreach (Vector3 swimPosition in _positionsSwim)
		{
			Debug.DrawLine(base.transform.position + _heightRaycastOffset, swimPosition, Color.red);
		}
		Debug.DrawLine(base.transform.position + _heightRaycastOffset, _currentMovementDirection * 10f + base.transform.position, Color.white);
	}

	private Vector3 FindPositionToGo()
	{
		// With 40 probe points the rays are 9 degrees apart, fanned out from the fish's forward
		// direction.
		float angleStep = 360f / _positionsSwim.Length;
		for (int i = 0; i < _positionsSwim.Length; i++)
		{
			Vector3 rayDirection = base.transform.forward;
			rayDirection = Quaternion.Euler(0f, angleStep * i, 0f) * rayDirection;
			Ray ray = new Ray(base.transform.position + _heightRaycastOffset, rayDirection);
			// Only bit 11 is set (1 << 11), so the rays hit just that one layer.
			int layerMask = 2048;
			float maxDistance = 15f;
			if (Physics.Raycast(ray, out var hitInfo, maxDistance, layerMask))
			{
				_positionsSwim[i] = hitInfo.point;
			}
			else
			{
				// When a ray hits nothing, its point is placed at the full 15-unit reach. Every
				// point is then flattened to the fish's height.
				_positionsSwim[i] = base.transform.position + maxDistance * rayDirection;
			}
			_positionsSwim[i].y = base.transform.position.y;
		}
		List<Vector3> pointsInFrontOfPlayer = new List<Vector3>();
		foreach (Vector3 swimPosition in _positionsSwim)
		{
			// Keeps only the points that lie on the side the player is facing, measured from the
			// fish.
			if (Vector3.Dot((swimPosition - base.transform.position).normalized, _player.transform.forward) > 0f)
			{
				pointsInFrontOfPlayer.Add(swimPosition);
			}
		}
		// If no point lies ahead of the player, the list is empty and indexing it throws.
		int index = Random.Range(0, pointsInFrontOfPlayer.Count);
		return pointsInFrontOfPlayer[index];
	}
}
