// Stand-in for the TextMesh Pro package: text components, assets and settings; they hold their text and values and render nothing.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Asset : ScriptableObject
    {
    }

    public class TMP_SpriteAsset : TMP_Asset
    {
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected float m_fontSize = 36;
        [SerializeField] protected TMP_SpriteAsset m_spriteAsset;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; havePropertiesChanged = true; }
        }

        /// <summary>
        /// Setting fontSize only stores the value here, while the package also flags the properties
        /// as changed and marks the layout and vertices dirty.
        /// </summary>
        public float fontSize { get { return m_fontSize; } set { m_fontSize = value; } }
        public TMP_SpriteAsset spriteAsset { get { return m_spriteAsset; } set { m_spriteAsset = value; } }
        public bool havePropertiesChanged { get; set; }
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
