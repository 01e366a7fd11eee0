/*
 * Fades a set of building fire effects in and out. Awake reads starting values from the first
 * effect object's children Fire, Glow and Light, and the tint colour of WallBase. While the base
 * update returns true, FireUpUpdate and FireDownUpdate apply the inherited _lerpValue to every
 * effect object. Emission rates and light range scale from zero up to those starting values, and
 * the wall tint's alpha is set to _lerpValue. FireReset clears and hides every effect object.
 */
using UnityEngine;

public class FireEffectBuilding : FireEffect
{
	private ParticleSystem.EmissionModule _fireEmission;

	private ParticleSystem.EmissionModule _glowEmission;

	private Light _light;

	/// <summary>
	/// Read only from _fireEffects[0], but every object in _fireEffects is scaled against these
	/// same starting values.
	/// </summary>
	private float _staringEmissionFire;

	private float _startingEmissionGlow;

	private float _startingLight;

	private Color _shaderColor;

	/// <summary>
	/// Hides the inherited Awake with new instead of overriding it, and caches the baseline rates,
	/// light range and tint colour.
	/// </summary>
	private new void Awake()
	{
		_fireEmission = _fireEffects[0].transform.Find("Fire").GetComponent<ParticleSystem>().emission;
		_glowEmission = _fireEffects[0].transform.Find("Glow").GetComponent<ParticleSystem>().emission;
		_shaderColor = _fireEffects[0].transform.Find("WallBase").GetComponent<MeshRenderer>().material.GetColor("_TintColor");
		_light = _fireEffects[0].transform.Find("Light").GetComponent<Light>();
		_staringEmissionFire = _fireEmission.rateOverTime.constant;
		_startingEmissionGlow = _glowEmission.rateOverTime.constant;
		_startingLight = _light.range;
	}

	protected override bool FireUpUpdate()
	{
		if (!base.FireUpUpdate())
		{
			return false;
		}
		// The rising speed of 0.2 is thirty times lower than the 6 set in FireDownUpdate.
		_speed = 0.2f;
		_shaderColor.a = _lerpValue;
		foreach (GameObject fireEffect in _fireEffects)
		{
			// The module and light fields are reassigned for each effect object because each one
			// has its own Fire, Glow and Light children. Assigning rateOverTime through an
			// EmissionModule struct writes through to that particle system.
			_fireEmission = fireEffect.transform.Find("Fire").GetComponent<ParticleSystem>().emission;
			_glowEmission = fireEffect.transform.Find("Glow").GetComponent<ParticleSystem>().emission;
			fireEffect.transform.Find("WallBase").GetComponent<MeshRenderer>().material.SetColor("_TintColor", _shaderColor);
			_light = fireEffect.transform.Find("Light").GetComponent<Light>();
			// Rates scale linearly from zero. For example, with a starting fire rate of 50 and
			// _lerpValue 0.5 the fire emits 25 per second, and a light range of 8 becomes 4.
			_fireEmission.rateOverTime = Mathf.Lerp(0f, _staringEmissionFire, _lerpValue);
			_glowEmission.rateOverTime = Mathf.Lerp(0f, _startingEmissionGlow, _lerpValue);
			_light.range = Mathf.Lerp(0f, _startingLight, _lerpValue);
		}
		return true;
	}

	protected override bool FireDownUpdate()
	{
		if (!base.FireDownUpdate())
		{
			return false;
		}
		_speed = 6f;
		// The same colour value, with its alpha set to _lerpValue, is written to every WallBase
		// material.
		_shaderColor.a = _lerpValue;
		foreach (GameObject fireEffect in _fireEffects)
		{
			_fireEmission = fireEffect.transform.Find("Fire").GetComponent<ParticleSystem>().emission;
			_glowEmission = fireEffect.transform.Find("Glow").GetComponent<ParticleSystem>().emission;
			fireEffect.transform.Find("WallBase").GetComponent<MeshRenderer>().material.SetColor("_TintColor", _shaderColor);
			_light = fireEffect.transform.Find("Light").GetComponent<Light>();
			_fireEmission.rateOverTime = Mathf.Lerp(0f, _staringEmissionFire, _lerpValue);
			_glowEmission.rateOverTime = Mathf.Lerp(0f, _startingEmissionGlow, _lerpValue);
			_light.range = Mathf.Lerp(0f, _startingLight, _lerpValue);
		}
		return true;
	}

	protected override void FireReset()
	{
		base.FireReset();
		// Each effect has its live particles cleared, its rates zeroed and its wall tint made
		// fully transparent, and then its object is deactivated.
		foreach (GameObject fireEffect in _fireEffects)
		{
			fireEffect.transform.Find("Fire").GetComponent<ParticleSystem>().Clear();
			fireEffect.transform.Find("Glow").GetComponent<ParticleSystem>().Clear();
			ParticleSystem.EmissionModule fireEmission = fireEffect.transform.Find("Fire").GetComponent<ParticleSystem>().emission;
			fireEmission.rateOverTime = 0f;
			ParticleSystem.EmissionModule glowEmission = fireEffect.transform.Find("Glow").GetComponent<ParticleSystem>().emission;
			glowEmission.rateOverTime = 0f;
			_shaderColor.a = 0f;
			fireEffect.transform.Find("WallBase").GetComponent<MeshRenderer>().material.SetColor("_TintColor", _shaderColor);
			fireEffect.transform.gameObject.SetActive(value: false);
		}
	}
}
