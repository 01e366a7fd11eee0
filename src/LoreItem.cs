/*
 * Item exposing a serialized picture and text ID; HasText is false while the ID is empty.
 */
using UnityEngine;

public class LoreItem : Item {
    [SerializeField] 
    private Sprite m_Picture;

    [SerializeField] 
    private string m_sLocTextID = "";
    
    public bool HasText => m_sLocTextID != "";

    public string TextID => m_sLocTextID;
    public Sprite Picture => m_Picture;
}
