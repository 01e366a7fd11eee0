/*
 * While enabled, moves the camera through the CameraIntroPoint children of the scene object
 * "IntroStoryCamPoints". Each child is read in child order. Restart jumps to the first point.
 * Update then polls the active point and moves on when UpdateNow returns true, looping back to the
 * start. OnCamPositionChanged fires on each move.
 */
using MalbersAnimations;
using System;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraDollyEffect : MonoBehaviour
{
    [Header("If left empty only default position considered")]
    CameraIntroPoint[] m_PointsToVisit;

    public Action OnCamPositionChanged { get; set; }

    float _originalFOV;
    Camera _camera;

    /// <summary>
    /// −1 means no point is active, so Update idles until Restart is called.
    /// </summary>
    int m_iPointID = -1;

    void OnEnable()
    {
        _camera = GetComponent<Camera>();
        _originalFOV = _camera.fieldOfView;

        //Get story cam points
        GameObject goStoryCamPoints =  GameObject.Find("IntroStoryCamPoints");

        m_PointsToVisit = new CameraIntroPoint[goStoryCamPoints.transform.childCount];
        for (int i = 0; i < m_PointsToVisit.Length; i++)
        {
            m_PointsToVisit[i] = goStoryCamPoints.transform.GetChild(i).GetComponent<CameraIntroPoint>();
        }
    }

    void OnDisable()
    {
        // Restores the FOV captured on enable.
        _camera.fieldOfView = _originalFOV;
    }

    void Update()
    {
        if (m_iPointID > -1)
        {
            if (m_PointsToVisit[m_iPointID].UpdateNow())
            {
                OnNextPoint();
            }
        }
    }

    void OnNextPoint()
    {
        if (m_PointsToVisit == null || m_PointsToVisit.Length == 0)
        {
            Debug.Log("Intro no points set!");
            return;
        }

        ++m_iPointID;
        // Wraps to the first point after the last, so the tour repeats.
        if (m_iPointID >= m_PointsToVisit.Length)
        {
            m_iPointID = 0;
        }
        m_PointsToVisit[m_iPointID].Set(_camera);

        OnCamPositionChanged?.Invoke();
    }

    public void Restart()
    {
        m_iPointID = -1;
        OnNextPoint();
    }
}
