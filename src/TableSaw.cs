/*
 * Runs a table saw driven by the EnginePropelledMachine on the same object. While the engine runs,
 * a loose WoodworkItem entering the detection zone is frozen. Tick blends it onto the table for
 * about a second, then slides it along the saw's forward axis for m_fTimePerLog seconds of powered
 * time. CompleteCurrentLog then swaps the log for plank stacks. Particles, loop audio and blade
 * spin follow IsPropelledNow every tick. State is saved as text in Basic, Conn and Work sections.
 * ReadAdditionaInfoFromSave only parses these into fields, and PostLoad must run after it to
 * reconnect the engine and re-grab the log.
 */
using System.Collections.Generic;
using UnityEngine;

public class TableSaw : Item, IInteractive, IZoneTarget, ISaveObject
{
	[SerializeField]
	private Transform m_tPlanksSpawnPoint;

	[SerializeField]
	private HelperZone m_LogDetectionZone;

	[SerializeField]
	private Transform m_tActiveBlade;

	[Header("General")]
	[SerializeField]
	private float m_fTimePerLog = 8f;

	[Header("Audio")]
	[SerializeField]
	private AudioSource m_AudioSourceLoop;

	[SerializeField]
	private AudioClip m_acConnectClip;

	[SerializeField]
	private AudioClip m_acCuttingClip;

	[SerializeField]
	private AudioClip m_acIdleClip;

	[Header("FX")]
	[SerializeField]
	private Transform m_tWorkingParticlesParent;

	private List<ParticleSystem> m_WorkingEmitters = new List<ParticleSystem>();

	private EnginePropelledMachine m_EPM;

	private Rigidbody m_RB;

	private bool m_bFallenOver;

	/// <summary>
	/// Cutting fraction from 0 to 1. It is kept, not reset, while the engine is off, so a paused
	/// cut resumes where it stopped.
	/// </summary>
	private float m_fProgress;

	private bool m_bWorking;

	private bool m_bPlacingLog;

	/// <summary>
	/// Placement blend from 0 to 1, advanced by smoothDeltaTime, so placing takes about one second
	/// whatever the engine does.
	/// </summary>
	private float m_fPlacingFade;

	private Vector3 m_vStartLogPos = Vector3.zero;

	private Quaternion m_qStartLogRot = Quaternion.identity;

	/// <summary>
	/// Position where sliding starts; m_vLogFinalPos is where it ends.
	/// </summary>
	private Vector3 m_vLogTargetPos = Vector3.zero;

	private Quaternion m_qTargetLogRot = Quaternion.identity;

	private Vector3 m_vLogFinalPos = Vector3.zero;

	private float m_fLogLength = 1f;

	private const string _divider = "nitm";

	private const string _woodWorkDivider = "woodW";

	private WoodworkItem m_CurrentWWI;

	/// <summary>
	/// Engine SaveID read from the Conn section; PostLoad treats 0 as no engine.
	/// </summary>
	private int m_iEPMID;

	/// <summary>
	/// Log reference from the Work section as tree SaveID, "woodW", woodwork ID; PostLoad splits
	/// and resolves it.
	/// </summary>
	private string m_sPostLoadLogID = "";

	protected override void Awake()
	{
		base.Awake();
		m_RB = GetComponent<Rigidbody>();
		m_EPM = GetComponent<EnginePropelledMachine>();
		foreach (ParticleSystem item in m_tWorkingParticlesParent.GetComponentsInChildren<ParticleSystem>())
		{
			m_WorkingEmitters.Add(item);
		}
		// Starts with emission off and the idle clip set.
		SetWorking(false);
	}

	public override void Tick()
	{
		base.Tick();
		CheckIfFallenOver();
		if (m_bPlacingLog)
		{
			m_fPlacingFade += Time.smoothDeltaTime;
			if (m_fPlacingFade >= 1f)
			{
				m_fPlacingFade = 1f;
				m_bPlacingLog = false;
			}
			m_CurrentWWI.transform.position = Vector3.Lerp(m_vStartLogPos, m_vLogTargetPos, m_fPlacingFade);
			m_CurrentWWI.transform.rotation = Quaternion.Lerp(m_qStartLogRot, m_qTargetLogRot, m_fPlacingFade);
		}
		if (m_EPM.IsPropelledNow())
		{
			// Progress only advances once placement has finished.
			if (!m_bPlacingLog && m_CurrentWWI != null)
			{
				if (!m_bWorking)
				{
					SetWorking(true);
				}
				// With the default 8 seconds at 60 frames per second, each frame adds about
				// 0.0021, reaching 1 after 8 powered seconds.
				m_fProgress += Time.deltaTime / m_fTimePerLog;
				// Lerp clamps its factor, so any overshoot past 1 leaves the log exactly at the
				// end position.
				m_CurrentWWI.transform.position = Vector3.Lerp(m_vLogTargetPos, m_vLogFinalPos, m_fProgress);
				if (m_fProgress >= 1f)
				{
					CompleteCurrentLog();
				}
			}
			if (!m_AudioSourceLoop.isPlaying)
			{
				m_AudioSourceLoop.Play();
			}
			// Blade turns at 3000 degrees per second while powered, with or without a log.
			m_tActiveBlade.Rotate(Vector3.right * Time.deltaTime * 3000f);
		}
		else
		{
			if (m_bWorking)
			{
				SetWorking(false);
			}
			if (m_AudioSourceLoop.isPlaying)
			{
				m_AudioSourceLoop.Stop();
			}
		}
	}

	private void SetWorking(bool b)
	{
		m_bWorking = b;
		for (int i = 0; i < m_WorkingEmitters.Count; i++)
		{
			ParticleSystem.EmissionModule emission = m_WorkingEmitters[i].emission;
			emission.enabled = b;
		}
		// Cutting clip while working, idle clip otherwise; the loop source plays whichever is set.
		m_AudioSourceLoop.clip = ((!b) ? m_acIdleClip : m_acCuttingClip);
	}

	public override void GetInteractions(List<Interaction> list)
	{
		// A fallen saw offers only the reset, hiding the engine and base interactions.
		if (m_bFallenOver)
		{
			list.Add(new Interaction("ResetVehicle", null, base.gameObject, Reset));
			return;
		}
		if (m_EPM.IsConnected())
		{
			list.Add(new Interaction("DisconnectEngine", null, base.gameObject, DisconnectEngine));
		}
		else
		{
			list.Add(new Interaction("ConnectEngine", null, base.gameObject, TryToConnectEngine));
		}
		base.GetInteractions(list);
	}

	public void TryToConnectEngine()
	{
		m_EPM.TryToConnectEngine();
	}

	public void TryToConnectEngine(EnginePortable engineOverride)
	{
		m_EPM.TryToConnectEngine(engineOverride);
	}

	public void DisconnectEngine()
	{
		m_EPM.DisconnectEngine();
	}

	private void Reset()
	{
		m_bFallenOver = false;
		// Stands the saw upright facing world forward, whatever its previous heading, and gives
		// control back to physics.
		base.transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
		m_RB.isKinematic = false;
		m_RB.useGravity = true;
	}

	private void CheckIfFallenOver()
	{
		// Fallen when the up axis has y of 0.2 or less, a tilt of about 78 degrees or more.
		m_bFallenOver = base.transform.up.y <= 0.2f;
	}

	protected override void InitializeDropped()
	{
		base.InitializeDropped();
		m_LogDetectionZone.gameObject.layer = LayerMask.NameToLayer("Zone");
	}

	protected override void InitializeStored()
	{
		// Releases the log and the engine before storing, so neither stays tied to the stored saw.
		FreeCurrentLog();
		m_EPM.DisconnectEngine();
		SetWorking(false);
		base.InitializeStored();
	}

	/// <summary>
	/// Accepts only while no log is held, and only objects parented directly to DynamicsHolder with
	/// a WoodworkItem on themselves or a parent.
	/// </summary>
	private bool VerifyObjectToCut(GameObject go)
	{
		if (m_CurrentWWI != null)
		{
			return false;
		}
		if (go.transform.parent != DynamicsHolder.Instance.transform)
		{
			return false;
		}
		WoodworkItem woodworkItem = go.GetComponent<WoodworkItem>();
		if (woodworkItem == null)
		{
			woodworkItem = go.GetComponentInParent<WoodworkItem>();
		}
		return woodworkItem != null;
	}

	private void StartCutting(GameObject go)
	{
		PuttingDownActivity puttingDownActivity = Player.Instance.GetComponent<PuttingDownActivity>();
		// Ends the player's carrying of the log first, so the carry and this code do not both move
		// it.
		if (puttingDownActivity != null && puttingDownActivity.IsHoldingTowableNow(go))
		{
			puttingDownActivity.EndActivity();
		}
		WoodworkItem woodworkItem = go.GetComponent<WoodworkItem>();
		if (woodworkItem == null)
		{
			woodworkItem = go.GetComponentInParent<WoodworkItem>();
		}
		m_CurrentWWI = woodworkItem;
		// Colliders off and rigidbody kinematic, so only Tick's transform writes move the log.
		foreach (Collider collider in woodworkItem.GetComponentsInChildren<Collider>())
		{
			collider.enabled = false;
		}
		woodworkItem.GetComponent<Rigidbody>().isKinematic = true;
		m_fProgress = 0f;
		float scaleX = m_CurrentWWI.transform.localScale.x;
		CapsuleCollider logCollider = m_CurrentWWI.GetComponent<CapsuleCollider>();
		// Log length is the capsule height times the x scale. This needs a CapsuleCollider on the
		// same object as the WoodworkItem.
		m_fLogLength = logCollider.height * scaleX;
		m_bPlacingLog = true;
		m_fPlacingFade = 0f;
		// Points the log's forward along the saw's up axis and its up along the saw's forward
		// axis.
		m_qTargetLogRot = Quaternion.LookRotation(base.transform.up, base.transform.forward);
		m_vStartLogPos = m_CurrentWWI.transform.position;
		m_qStartLogRot = m_CurrentWWI.transform.rotation;
		// Lifts the log by its scaled radius onto the zone, shifts it half a length forward, and
		// subtracts the rotated scaled center so the capsule, not the pivot, is aligned. Example:
		// height 2, scale 1.5 gives length 3, starting 1.5 ahead of the zone.
		m_vLogTargetPos = m_LogDetectionZone.transform.position + base.transform.up * logCollider.radius * scaleX + base.transform.forward * m_fLogLength * 0.5f - m_qTargetLogRot * logCollider.center * scaleX;
		// The end point is one full length behind the start, so the log passes completely through;
		// in the example it ends 1.5 behind the zone.
		m_vLogFinalPos = m_vLogTargetPos - base.transform.forward * m_fLogLength;
	}

	private void CompleteCurrentLog()
	{
		if (m_CurrentWWI == null)
		{
			return;
		}
		// Plank count is the hand-saw amount times 1.25 rounded up: 4 gives 5, 3 gives 4. Zero or
		// less spawns nothing.
		int remainingCount = Mathf.CeilToInt(m_CurrentWWI.HandSawEffectAmount * 1.25f);
		if (remainingCount > 0)
		{
			ItemData handSawEffectItemData = m_CurrentWWI.HandSawEffectItemData;
			Vector3 spawnOffset = Vector3.zero;
			// Splits the count into stacks no larger than one stack accepts, raising each next
			// stack by the prefab's y spacing.
			while (remainingCount > 0)
			{
				int stackCount = handSawEffectItemData.ItemStackPrefab.GetMaxItemCountToReceive(handSawEffectItemData);
				if (stackCount > remainingCount)
				{
					stackCount = remainingCount;
				}
				ItemStack plankStack = Object.Instantiate(handSawEffectItemData.ItemStackPrefab);
				plankStack.transform.position = m_tPlanksSpawnPoint.position + spawnOffset;
				plankStack.transform.rotation = m_tPlanksSpawnPoint.rotation;
				plankStack.transform.parent = DynamicsHolder.Instance.transform;
				plankStack.AddItems(handSawEffectItemData, stackCount);
				remainingCount -= stackCount;
				spawnOffset += Vector3.up * handSawEffectItemData.ItemStackPrefab.GetSpacing.y;
			}
		}
		Object.Destroy(m_CurrentWWI.gameObject);
		m_CurrentWWI = null;
		SetWorking(false);
	}

	private void FreeCurrentLog()
	{
		m_fProgress = 0f;
		if (m_CurrentWWI != null)
		{
			// Includes inactive colliders; the log is dropped where it currently is.
			foreach (Collider collider in m_CurrentWWI.GetComponentsInChildren<Collider>(true))
			{
				collider.enabled = true;
			}
			m_CurrentWWI.GetComponent<Rigidbody>().isKinematic = false;
			m_CurrentWWI = null;
		}
	}

	public void OnZoneEntered(GameObject zone, GameObject who)
	{
		// Cutting starts only on entry while the engine runs, because OnZoneLeft does nothing and
		// nothing rechecks objects already inside the zone.
		if (zone == m_LogDetectionZone.gameObject && m_EPM.IsPropelledNow() && VerifyObjectToCut(who))
		{
			StartCutting(who);
		}
	}

	public void OnZoneLeft(GameObject zone, GameObject who)
	{
	}

	/// <summary>
	/// Builds "Basic&gt;x:y:z|qx:qy:qz:qw&lt;Basic" followed by "Conn&gt;id&lt;Conn" and
	/// "Work&gt;...&lt;Work". Conn holds the engine SaveID or "0". Work holds "NULL", or the log
	/// reference, placing flag, fade, progress, length, start pose, target and final positions,
	/// each followed by "|".
	/// </summary>
	public override string GiveAdditionalInfoSave()
	{
		string text = "";
		string basicSection = "Basic>";
		Vector3 position = base.transform.position;
		basicSection = basicSection + position.x + ":" + position.y + ":" + position.z + "|";
		Quaternion rotation = base.transform.rotation;
		basicSection = basicSection + rotation.x + ":" + rotation.y + ":" + rotation.z + ":" + rotation.w;
		basicSection += "<Basic";
		string connSection = "Conn>";
		if (m_EPM.IsConnected())
		{
			connSection += m_EPM.GetSaveID();
		}
		else
		{
			connSection += "0";
		}
		connSection += "<Conn";
		string workSection = "Work>";
		if (m_CurrentWWI == null)
		{
			workSection += "NULL";
		}
		else
		{
			workSection = workSection + m_CurrentWWI.TreeCutDown.SaveID + "woodW" + m_CurrentWWI.IDWoodWorkItem + "|";
			workSection = workSection + ((!m_bPlacingLog) ? "0" : "1") + "|";
			workSection = workSection + m_fPlacingFade + "|";
			workSection = workSection + m_fProgress + "|";
			workSection = workSection + m_fLogLength + "|";
			workSection = workSection + m_vStartLogPos.x + ":" + m_vStartLogPos.y + ":" + m_vStartLogPos.z + "|";
			workSection = workSection + m_qStartLogRot.x + ":" + m_qStartLogRot.y + ":" + m_qStartLogRot.z + ":" + m_qStartLogRot.w + "|";
			workSection = workSection + m_vLogTargetPos.x + ":" + m_vLogTargetPos.y + ":" + m_vLogTargetPos.z + "|";
			workSection = workSection + m_vLogFinalPos.x + ":" + m_vLogFinalPos.y + ":" + m_vLogFinalPos.z + "|";
		}
		workSection += "<Work";
		basicSection += text;
		connSection += workSection;
		connSection += text;
		return basicSection + connSection;
	}

	public override string[] ReadAdditionaInfoFromSave(string info)
	{
		base.ReadAdditionaInfoFromSave(info);
		// Indexes 0 and 1 are position and rotation; a malformed section throws here.
		string[] sectionFields = Utils.ExtractString(info, "Basic>", "<Basic").Split('|');
		string[] vectorValues = sectionFields[0].Split(':');
		Vector3 position = new Vector3(Utils.GetFloat(vectorValues[0]), Utils.GetFloat(vectorValues[1]), Utils.GetFloat(vectorValues[2]));
		string[] quaternionValues = sectionFields[1].Split(':');
		Quaternion rotation = new Quaternion(Utils.GetFloat(quaternionValues[0]), Utils.GetFloat(quaternionValues[1]), Utils.GetFloat(quaternionValues[2]), Utils.GetFloat(quaternionValues[3]));
		base.transform.position = position;
		base.transform.rotation = rotation;
		string connSection = Utils.ExtractString(info, "Conn>", "<Conn");
		if (connSection != "")
		{
			// Colons are stripped before parsing; text that still fails only logs and leaves
			// m_iEPMID unchanged.
			connSection = connSection.Replace(":", "");
			int result;
			if (int.TryParse(connSection, out result))
			{
				m_iEPMID = int.Parse(connSection);
			}
			else
			{
				Debug.Log("Exception: ChaffCutter load sConnectionData: '" + connSection + "'");
			}
		}
		// The Work section is optional; when it is absent or NULL the log fields keep their
		// current values.
		if (info.Contains("Work>"))
		{
			string workSection = Utils.ExtractString(info, "Work>", "<Work");
			if (workSection != "NULL")
			{
				// The trailing "|" leaves an empty last element; only indexes 0 to 8 are read.
				sectionFields = workSection.Split('|');
				m_sPostLoadLogID = sectionFields[0];
				m_bPlacingLog = sectionFields[1] == "1";
				m_fPlacingFade = Utils.GetFloat(sectionFields[2]);
				m_fProgress = Utils.GetFloat(sectionFields[3]);
				m_fLogLength = Utils.GetFloat(sectionFields[4]);
				vectorValues = sectionFields[5].Split(':');
				m_vStartLogPos = new Vector3(Utils.GetFloat(vectorValues[0]), Utils.GetFloat(vectorValues[1]), Utils.GetFloat(vectorValues[2]));
				quaternionValues = sectionFields[6].Split(':');
				m_qStartLogRot = new Quaternion(Utils.GetFloat(quaternionValues[0]), Utils.GetFloat(quaternionValues[1]), Utils.GetFloat(quaternionValues[2]), Utils.GetFloat(quaternionValues[3]));
				vectorValues = sectionFields[7].Split(':');
				m_vLogTargetPos = new Vector3(Utils.GetFloat(vectorValues[0]), Utils.GetFloat(vectorValues[1]), Utils.GetFloat(vectorValues[2]));
				vectorValues = sectionFields[8].Split(':');
				m_vLogFinalPos = new Vector3(Utils.GetFloat(vectorValues[0]), Utils.GetFloat(vectorValues[1]), Utils.GetFloat(vectorValues[2]));
			}
		}
		return null;
	}

	public override void PostLoad()
	{
		base.PostLoad();
		if (m_iEPMID != 0)
		{
			Component engineSaveObject = SaveFileManager.Instance.GetSaveObjectByID(m_iEPMID);
			if (engineSaveObject != null)
			{
				EnginePortable enginePortable = engineSaveObject.gameObject.GetComponent<EnginePortable>();
				if (enginePortable != null)
				{
					// Passing the engine skips the range search, so the saved link is restored
					// wherever the engine lies.
					TryToConnectEngine(enginePortable);
				}
			}
		}
		if (m_EPM.IsPropelledNow())
		{
			// Restores the powered visuals when the reconnected engine is already on.
			m_EPM.OnEngineTurnedOn();
		}
		if (!(m_sPostLoadLogID == ""))
		{
			string[] logIdParts = m_sPostLoadLogID.Split(new string[1] { "woodW" }, System.StringSplitOptions.None);
			int treeSaveID = Utils.StringToInt(logIdParts[0]);
			int woodworkID = Utils.StringToInt(logIdParts[1]);
			Component treeSaveObject = SaveFileManager.Instance.GetSaveObjectByID(treeSaveID);
			TreeCutDown treeCutDown = (treeSaveObject != null) ? treeSaveObject.GetComponent<TreeCutDown>() : null;
			if (treeCutDown != null)
			{
				WoodworkItem woodworkItem = treeCutDown.GetWoodWorkItemByID(woodworkID);
				if (woodworkItem != null)
				{
					// Regrabs the log like StartCutting but keeps the loaded placement and
					// progress values, so Tick continues from the saved pose.
					m_CurrentWWI = woodworkItem;
					foreach (Collider collider in woodworkItem.GetComponentsInChildren<Collider>())
					{
						collider.enabled = false;
					}
					woodworkItem.GetComponent<Rigidbody>().isKinematic = true;
				}
				else
				{
					Debug.LogError("Error: woodwork (ID:" + woodworkID + ") of tree (ID:" + treeSaveID + ") not found!");
				}
			}
			else
			{
				Debug.LogError("Error: tree (ID:" + treeSaveID + ") not found!");
			}
		}
	}

	public override bool ShouldBeFrozen()
	{
		// Never frozen while an engine is connected, so a connected saw keeps ticking.
		if (m_EPM.IsConnected())
		{
			return false;
		}
		return base.ShouldBeFrozen();
	}

	public override void OnUnfrozenByArea()
	{
		if (!m_EPM.IsConnected())
		{
			base.OnUnfrozenByArea();
		}
	}

	public override void OnCarried()
	{
		// Same release order as storing, so a carried saw holds no log or engine.
		FreeCurrentLog();
		m_EPM.DisconnectEngine();
		SetWorking(false);
		base.OnCarried();
	}
}
