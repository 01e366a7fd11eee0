/*
 * Fades a single fire effect, with fire, glow, sparks and light, up and down. Awake caches the
 * emission modules and their starting rates from _fireEffects[0], then switches that object off.
 * While the base update returns true, the up and down updates scale every rate and the light range
 * by the inherited _lerpValue. FireReset clears the particles and sets all of them to zero.
 */
using UnityEngine;

public class FireEffectChicken : FireEffect
{
	private ParticleSystem.EmissionModule _fireEmission;

	private ParticleSystem.EmissionModule _glowEmission;

	private ParticleSystem.EmissionModule _sparksEmission;

	private Light _light;

	private float _startingGlowEmission;

	private float _startingSparksEmission;

	private float _startingFireEmission;

	private float _startingLightRange;

	private new void Awake()
	{
		_fireEmission = _fireEffects[0].transform.Find("Fire").GetComponent<ParticleSystem>().emission;
		_glowEmission = _fireEffects[0].transform.Find("Glow").GetComponent<ParticleSystem>().emission;
		_sparksEmission = _fireEffects[0].transform.Find("Sparks").GetComponent<ParticleSystem>().emission;
		_light = _fireEffects[0].transform.Find("Light").GetComponent<Light>();
		_startingFireEmission = _fireEmission.rateOverTime.constant;
		_startingGlowEmission = _glowEmission.rateOverTime.constant;
		_startingSparksEmission = _sparksEmission.rateOverTime.constant;
		_startingLightRange = _light.range;
		// The object is switched off only after its starting values have been read, so those
		// values are the ones it had before Awake.
		_fireEffects[0].SetActive(value: false);
	}

	protected override bool FireUpUpdate()
	{
		if (!base.FireUpUpdate())
		{
			return false;
		}
		_speed = 0.2f;
		// Only _fireEffects[0] is driven, through the modules cached in Awake. Each rate and the
		// light range runs from zero at _lerpValue 0 to its cached starting value at 1.
		_fireEmission.rateOverTime = Mathf.Lerp(0f, _startingFireEmission, _lerpValue);
		_glowEmission.rateOverTime = Mathf.Lerp(0f, _startingGlowEmission, _lerpValue);
		_sparksEmission.rateOverTime = Mathf.Lerp(0f, _startingSparksEmission, _lerpValue);
		_light.range = Mathf.Lerp(0f, _startingLightRange, _lerpValue);
		return true;
	}

	protected override bool FireDownUpdate()
	{
		if (!base.FireDownUpdate())
		{
			return false;
		}
		// Fading down runs at 3, fifteen times the 0.2 used when fading up.
		_speed = 3f;
		_fireEmission.rateOverTime = Mathf.Lerp(0f, _startingFireEmission, _lerpValue);
		_glowEmission.rateOverTime = Mathf.Lerp(0f, _startingGlowEmission, _lerpValue);
		_sparksEmission.rateOverTime = Mathf.Lerp(0f, _startingSparksEmission, _lerpValue);
		_light.range = Mathf.Lerp(0f, _startingLightRange, _lerpValue);
		return true;
	}

	/// <summary>
	/// Clears live particles and zeroes every rate and the light range. The effect object's active
	/// state is left as it is.
	/// </summary>
	protected override void FireReset()
	{
		_fireEffects[0].transform.Find("Glow").GetComponent<ParticleSystem>().Clear();
		_fireEffects[0].transform.Find("Sparks").GetComponent<ParticleSystem>().Clear();
		_fireEffects[0].transform.Find("Fire").GetComponent<ParticleSystem>().Clear();
		_fireEmission.rateOverTime = 0f;
		_glowEmission.rateOverTime = 0f;
		_sparksEmission.rateOverTime = 0f;
		_light.range = 0f;
	}
}
