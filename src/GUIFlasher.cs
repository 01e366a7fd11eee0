/*
 * Flashes an image. Flash sets it to the flash color, then each frame it fades back to the default
 * color over m_fFadeOutTime seconds. This repeats m_iRepetitions times, at least once, before the
 * component disables itself, so Update idles between flashes.
 */
using UnityEngine;
using UnityEngine.UI;

// ----------------------
public class GUIFlasher : MonoBehaviour
{
	[SerializeField]
	private Image m_Image;												// Obrazek do miereczkowania kolorem

	[SerializeField]
	private float m_fFadeOutTime = 2f;									// Czas powrotu do koloru bazowego

	[SerializeField]
	private Color m_cFlashColor;										// Kolor zalewajacy
	[SerializeField]
	private Color m_cDefaultColor;										// Kolor bazowy

	[SerializeField]
	private int m_iRepetitions = 1;
	private int m_iCounter = 1;

	private float m_fFlash;

	private void Awake()
	{
		enabled = false;
	}

	// -----------------------------------
	void Update()
	{
		// With a fade time of 2 s the level drops 0.5 per second, so each cycle lasts 2 s; three
		// repetitions end after 6 s.
		m_fFlash -= Time.deltaTime / m_fFadeOutTime;

		if (m_fFlash <= 0f)
		{
			m_fFlash = 0f;
			
			--m_iCounter;

			if (m_iCounter <= 0)
			{
				enabled = false;
			}
			else
				m_fFlash = 1f;
		}

		Refresh();
	}

	// -----------------------------------
	public void Flash()												// Start migania
	{
		enabled = true;
		m_fFlash = 1f;
		m_iCounter = m_iRepetitions;
	}

	// -----------------------------------
	private void Refresh()											// Ustawianie koloru na podstawie poziomu migniecia
	{
		m_Image.color = Color.Lerp(m_cDefaultColor, m_cFlashColor, m_fFlash);
	}
}
