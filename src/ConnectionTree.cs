/*
 * Lets a tree be chopped segment by segment. Each child object is one segment: ChopPart hides the
 * active segment nearest the blade and spawns a wood-chip particle there. Once no segment is
 * active, ChopOffBeam releases _partToFallOff as a physics body and sets Cut. ChangeMaterial
 * separately switches one submesh per segment to the highlight shader and starts Update pulsing
 * its _WhiteAmount. Awake must run first, because it fills the segment list that every other
 * method reads.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConnectionTree : MonoBehaviour
{
	[SerializeField]
	private GameObject _partToFallOff;
	[SerializeField]
	private Shader _customHighlighShader;
	[SerializeField]
	private int[] m_iHighlightSubMeshIDs;

	private Material _materialHandler;

	private List<GameObject> _parts = new List<GameObject>();
	private List<Renderer> _renderers = new List<Renderer>();
	private Color _highLightColor = new Color(0.24f, 1f, 0f);

	public TreeCutDown TreeCutDown;
	private Color _defaultColor;
	private Color _currentColor;

	private float _delta;
	private float _speed = 1f;

	private float _whiteAmount;
	private const float _maxWhiteAmount = 0.3f;

	private bool _changeMaterial, _increase;

	public GameObject PartToFallOff
	{
		get
		{
			return _partToFallOff;
		}
	}
	public bool Cut
	{
		get;
		private set;
	}
	/// <summary>
	/// Segments are the direct children in hierarchy order, which is also the order
	/// ChopPartArtificial hides them in.
	/// </summary>
	void Awake()
	{
		foreach (Transform child in transform)
		{
			_parts.Add(child.gameObject);
		}

		// Without configured IDs the array becomes all zeros, one entry per segment, so submesh 0
		// of each segment is highlighted.
		if (m_iHighlightSubMeshIDs == null || m_iHighlightSubMeshIDs.Length == 0)
		{
			m_iHighlightSubMeshIDs = new int[_parts.Count];
		}
	}

	public void ChopPart(Vector3 posOfBlade)
	{
		// Once the beam has been released, further hits do nothing.
		if (Cut)
		{
			return;
		}

		var lastChild = _parts[_parts.Count - 1];
		GameObject closestToTheBladeObject = null;

		var minDistance = float.PositiveInfinity;
		foreach (var part in _parts)
		{
			if (!part.activeSelf)
			{
				continue;
			}

			var currentDistance = Vector3.Distance(part.transform.position, posOfBlade);

			if (currentDistance < minDistance)
			{
				closestToTheBladeObject = part;
				minDistance = currentDistance;
			}
		}
		var particle = Instantiate(TreeCutDown.WoodChopParticlePrefab);
		particle.transform.position = closestToTheBladeObject.transform.position;

		closestToTheBladeObject.SetActive(false);

		var lastPart = true;

		foreach (var part in _parts)
		{
			if (part.activeSelf)
			{
				lastPart = false;
				break;
			}
		}

		if (lastPart)
		{
			ChopOffBeam();
		}
	}

	/// <summary>
	/// Counts hidden segments, and isAll is true only when none is still active. With three
	/// segments and one hidden, it returns 1 and false.
	/// </summary>
	public int GetNumberOffParts(out bool isAll)
	{
		int howManyParts = 0;

		isAll = true;

		foreach (var part in _parts)
		{
			if (!part.activeSelf)
			{
				howManyParts++;
			}
			else
			{
				isAll = false;
			}
		}
		return howManyParts;
	}

	/// <summary>
	/// Hides the first howMany segments in child order without calling ChopOffBeam; howMany must
	/// not exceed the segment count.
	/// </summary>
	public void ChopPartArtificial(int howMany)
	{
		for (int i = 0; i < howMany; i++)
		{
			_parts[i].SetActive(false);
		}
	}

	public void ChopAllPartsArtificial()
	{
		foreach (var part in _parts)
		{
			part.SetActive(false);
		}
		ChopOffBeam();
	}

	void Update()
	{
		if (_changeMaterial)
		{
			if(_increase)
			{
				_delta += Time.deltaTime * _speed;
			}
			else
			{
				_delta -= Time.deltaTime * _speed;
			}

			// _delta bounces between 0 and 1: at _speed 1 it climbs for about a second, flips
			// _increase at 1, then falls back. With _maxWhiteAmount 0.3, a _delta of 0.5 gives a
			// white amount of 0.15.
			_delta = Mathf.Clamp(_delta, 0, 1);

			if (_delta == 1)
			{
				_increase = false;
			}
			else if (_delta == 0)
			{
				_increase = true;
			}

			_whiteAmount = Mathf.Lerp(0, _maxWhiteAmount, _delta);
			foreach (var renderer in _renderers)
			{
				_materialHandler = renderer.material;
				_materialHandler.SetFloat("_WhiteAmount", _whiteAmount);
				renderer.material = _materialHandler;
				
			}
		}
	}

	public void ChangeMaterial()
	{
		if (m_iHighlightSubMeshIDs == null || m_iHighlightSubMeshIDs.Length == 0)
		{
			m_iHighlightSubMeshIDs = new int[_parts.Count];
		}

		_changeMaterial = true;
		_defaultColor = _parts[0].GetComponent<Renderer>().material.GetColor("_Color");
		_currentColor = _defaultColor;

		int i = 0;

		foreach (var part in _parts)
		{
			var renderer = part.GetComponent<Renderer>();
			var materials = renderer.materials;

			// m_iHighlightSubMeshIDs runs parallel to _parts, so entry i picks which material slot
			// of segment i gets the highlight shader.
			materials[m_iHighlightSubMeshIDs[i]].shader = _customHighlighShader;

			_renderers.Add(renderer);
			renderer.materials = materials;
			i++;
		}
	}

	private void ChopOffBeam()
	{
		GetComponent<Collider>().enabled = false;

        MalbersAnimationsExtensions.SetLayer(_partToFallOff, 10, true);

		// Reparenting keeps the beam's world position and rotation, so it falls from where it
		// stood.
		_partToFallOff.transform.SetParent(DynamicsHolder.Instance.transform, true);

		//Just to get the collision, but NOT to set any drops of cut down wood to any second,
		//because When chopping off beam, we need and the whole beam, not the drop of wood
		TreeCutDown.SetRigidBodyPartCutDown(_partToFallOff.AddComponent<Rigidbody>());
		Cut = true;

		// Towing and woodworking on the beam are switched on only now that it is loose.
		var towable = _partToFallOff.GetComponent<Towable>();
		
		if (towable != null)
		{
			towable.enabled = true;
		}

		var woodWorkItem = _partToFallOff.GetComponent<WoodworkItem>();

		if (woodWorkItem != null)
		{
			woodWorkItem.enabled = true;
		}
	}
}
