using UnityEngine;

[CreateAssetMenu(fileName = "KnowledgeBaseData", menuName = "KnowledgeBase/DefaultData")]
public class KnowledgeBaseData : ScriptableObject
{/// <summary>
 /// List of slide images to display
 /// Title is based on name of this data (Name_Title)
 /// Descriptions are based on slide number (Name_1, Name_2, etc
 /// </summary>
    [Header("List of slide images to display")]
    [Header("Title is based on name of this data (Name_Title)")]
    [Header("Descriptions are based on slide number (Name_1, Name_2, etc.")]
    [SerializeField] private Texture2D[] m_SlideImages;

    [SerializeField] private bool m_bFullVersionDisclaimer;

    /// <summary>
    /// Descriptions are looked up by slide number, so the slide count also sets how many
    /// description keys are read.
    /// </summary>
    public int SlideCount { get { return m_SlideImages.Length; } }
    /// <summary>
    /// No bounds check; idx must lie between 0 and SlideCount - 1.
    /// </summary>
    public Texture2D GetSlideImage(int idx) { return m_SlideImages[idx]; }
    public bool FullVersionDisclaimer { get { return m_bFullVersionDisclaimer; } }
}
