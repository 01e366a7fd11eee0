/*
 * Keeps BarrowlikeDrivingActivity's driving but swaps its per-frame prompts for End and a blade
 * toggle on the Pathmaker under the target, and raises the blades when the activity ends.
 */
using UnityEngine;

public class PathmakerDrivingActivity : BarrowlikeDrivingActivity
{
	private Pathmaker m_PathMaker;

	public override void StartActivity(Interaction interaction)
	{
		base.StartActivity(interaction);
		// Clears the preset after the base start has used it.
		ActivityPreset = null;
		Pathmaker pathmaker = interaction.InteractionTarget.GetComponent<Pathmaker>();
		if (pathmaker != null)
		{
			m_PathMaker = pathmaker;
		}
	}

	public override void EndActivity()
	{
		base.EndActivity();
		m_PathMaker.SetBladesDown(false);
	}

	protected override void UpdateDriving()
	{
		// Refills the base class's shared list each call; End uses the base OnGetOff.
		m_Interactions.Clear();
		m_Interactions.Add(new Interaction("End", null, base.gameObject, OnGetOff));
		// The toggle shows the opposite of the current digging state.
		if (m_PathMaker.IsDigging())
		{
			m_Interactions.Add(new Interaction("BladesUp", null, base.gameObject, OnBladesUp));
		}
		else
		{
			m_Interactions.Add(new Interaction("BladesDown", null, base.gameObject, OnBladesDown));
		}
		if (m_Interactions.Count == 0)
		{
			GUIInteractions.Instance.ClearInteractions("Mower Driving 1");
		}
		else
		{
			GUIInteractions.Instance.SetInteractions(m_Interactions);
		}
	}

	private void OnBladesUp()
	{
		m_PathMaker.SetBladesDown(false);
	}

	private void OnBladesDown()
	{
		m_PathMaker.SetBladesDown(true);
	}
}
