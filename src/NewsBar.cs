/*
 * Cycles a set of news panels one at a time, advancing on a timer that pauses while the pointer is
 * over the bar and while an externally set delay runs. Start filters the serialized panels by name
 * against DLC availability and build flags into the list to show, hides every panel, then shows
 * the first. OnNext and OnPrev wrap the index and restart the timer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class NewsBar : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	/// <summary>
	/// Entries whose name matches one of the three names checked in Start are filtered; any other
	/// entry is shown.
	/// </summary>
	[SerializeField] private GameObject[] m_AllNews; //... and then skip some of them in code

	[SerializeField] float m_fInterval = 2;

    private List<GameObject> m_NewsToShow = new List<GameObject>();

    private int m_iCurrent = 0;
	private float m_fTimer = 0;
    private float m_fDelay = 0;

    private bool m_bPointerHovering = false;

    private void Start()
    {
		Version appVer = Version.Instance;

        // A DLC entry is kept only when that DLC is not available and the build is not universal;
        // the third named entry is kept only outside universal and demo builds.
        foreach (GameObject news in m_AllNews)
		{
			if (news.name == "DLC_1_PimpMyCottageButton")
			{
				if (!DLCManager.Instance.IsDLCAvailable(DLCManager.DLCID.DLC_1_PimpMyCottage) &&
					!appVer.IsUniversal())
					m_NewsToShow.Add(news);
			}
			else if (news.name == "DLC_2_SpreadTheBreadButton")
			{

				if (!DLCManager.Instance.IsDLCAvailable(DLCManager.DLCID.DLC_2_SpreadTheBread) &&
					!appVer.IsUniversal())
					m_NewsToShow.Add(news);
			}
			else if (news.name == "FarmersFatherButton")
			{
				if (!appVer.IsUniversal() &&
					!appVer.IsDemo())
					m_NewsToShow.Add(news);
			}
			else
				m_NewsToShow.Add(news);
		}

		// Every panel, filtered or not, is hidden here, because ShowCurrent only touches the shown
		// list.
		for (int i = 0; i < m_AllNews.Length; i++)
			m_AllNews[i].SetActive(false);

		ShowCurrent();
	}

    void Update()
    {
		// While a delay is pending it counts down and blocks advancing; hover is only checked once
		// the delay has run out.
		if(m_fDelay > 0)
		{
			m_fDelay -= Time.deltaTime;
			return;
        }
		if (m_bPointerHovering)
			return;

		m_fTimer += Time.deltaTime;
		if(m_fTimer >= m_fInterval)
		{
			m_fTimer = 0;

			OnNext();
        }
    }

	public void SetDelay(float fDelay)
	{
		m_fDelay = fDelay;
	}

	public void OnNext()
	{
		m_fTimer = 0;
		m_iCurrent += 1;
        // With an empty list the index goes to 1 and wraps to 0, and ShowCurrent then does
        // nothing.
        if(m_iCurrent >= m_NewsToShow.Count)
            m_iCurrent = 0;
        ShowCurrent();
    }

	public void OnPrev()
	{
		m_fTimer = 0;
		m_iCurrent -= 1;
		if (m_iCurrent < 0)
			m_iCurrent = m_NewsToShow.Count - 1;
		ShowCurrent();
    }

    void ShowCurrent()
    {
		for (int i = 0; i < m_NewsToShow.Count; i++)
			m_NewsToShow[i].SetActive(i == m_iCurrent);
    }

	public void OnPointerEnter(PointerEventData eventData)
	{
		m_bPointerHovering = true;
    }

	public void OnPointerExit(PointerEventData eventData)
	{
		m_bPointerHovering = false;
    }
}
