// Stand-in for the TextMesh Pro package: text components, assets and settings; they hold their text and values and render nothing.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264, TopFlush = 272, TopGeoAligned = 288,
        Left = 513, Center = 514, Right = 516, Justified = 520, Flush = 528, CenterGeoAligned = 544,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032, BottomFlush = 1040, BottomGeoAligned = 1056,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052, BaselineJustified = 2056, BaselineFlush = 2064, BaselineGeoAligned = 2080,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100, MidlineJustified = 4104, MidlineFlush = 4112, MidlineGeoAligned = 4128,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196, CaplineJustified = 8200, CaplineFlush = 8208, CaplineGeoAligned = 8224,
        Converted = 65535
    }

    public enum HorizontalAlignmentOptions { Left = 1, Center = 2, Right = 4, Justified = 8, Flush = 16, Geometry = 32 }
    public enum VerticalAlignmentOptions { Top = 256, Middle = 512, Bottom = 1024, Baseline = 2048, Geometry = 4096, Capline = 8192 }

    [Flags]
    public enum FontStyles
    {
        Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32,
        Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512
    }

    public enum FontWeight { Thin = 100, ExtraLight = 200, Light = 300, Regular = 400, Medium = 500, SemiBold = 600, Bold = 700, Heavy = 800, Black = 900 }
    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }
    public enum TextWrappingModes { NoWrap = 0, Normal = 1, PreserveWhitespace = 2, PreserveWhitespaceNoWrap = 3 }
    public enum TextureMappingOptions { Character = 0, Line = 1, Paragraph = 2, MatchAspect = 3 }

    public abstract class TMP_Asset : ScriptableObject
    {
        public int hashCode;
        public Material material;
        public int materialHashCode;
    }

    public class TMP_FontAsset : TMP_Asset
    {
        public List<TMP_FontAsset> fallbackFontAssetTable = new List<TMP_FontAsset>();
        public bool HasCharacter(char character) { return true; }
        public bool HasCharacters(string text) { return true; }
    }

    public class TMP_SpriteAsset : TMP_Asset
    {
        public Texture spriteSheet;
        public List<TMP_SpriteAsset> fallbackSpriteAssets = new List<TMP_SpriteAsset>();
    }

    public class TMP_ColorGradient : ScriptableObject
    {
        public Color topLeft = Color.white;
        public Color topRight = Color.white;
        public Color bottomLeft = Color.white;
        public Color bottomRight = Color.white;
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public int lineNumber;
        public int pageNumber;
        public bool isVisible;
        public Vector3 topLeft;
        public Vector3 bottomLeft;
        public Vector3 topRight;
        public Vector3 bottomRight;
        public Color32 color;
        public float pointSize;
        public FontStyles style;
    }

    public struct TMP_LinkInfo
    {
        public TMP_Text textComponent;
        public int hashCode;
        public int linkIdFirstCharacterIndex;
        public int linkIdLength;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        internal string linkId;
        internal string linkText;

        public string GetLinkID() { return linkId ?? string.Empty; }
        public string GetLinkText() { return linkText ?? string.Empty; }
    }

    public struct TMP_LineInfo
    {
        public int characterCount;
        public int visibleCharacterCount;
        public int firstCharacterIndex;
        public int lastCharacterIndex;
        public float lineHeight;
        public float width;
    }

    // Counts the characters and lines of the text; holds no geometry.
    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public int spriteCount;
        public int spaceCount;
        public int wordCount;
        public int linkCount;
        public int lineCount;
        public int pageCount;
        public int materialCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];

        public TMP_TextInfo() { }
        public TMP_TextInfo(TMP_Text textComponent) { this.textComponent = textComponent; }

        internal void Fill(string text)
        {
            text = text ?? string.Empty;
            characterCount = text.Length;
            characterInfo = new TMP_CharacterInfo[text.Length];
            int line = 0;
            int spaces = 0;
            for (int i = 0; i < text.Length; i++)
            {
                characterInfo[i].character = text[i];
                characterInfo[i].index = i;
                characterInfo[i].lineNumber = line;
                characterInfo[i].isVisible = !char.IsWhiteSpace(text[i]);
                if (text[i] == ' ') spaces++;
                if (text[i] == '\n') line++;
            }
            spaceCount = spaces;
            lineCount = text.Length == 0 ? 0 : line + 1;
            wordCount = text.Split(new[] { ' ', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries).Length;
            pageCount = 1;
        }
    }

    public static class TMP_TextUtilities
    {
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) { return -1; }
        public static int FindIntersectingCharacter(TMP_Text text, Vector3 position, Camera camera, bool visibleOnly) { return -1; }
        public static int FindIntersectingWord(TMP_Text text, Vector3 position, Camera camera) { return -1; }
        public static int FindNearestCharacter(TMP_Text text, Vector3 position, Camera camera, bool visibleOnly) { return -1; }
        public static bool IsIntersectingRectTransform(RectTransform rectTransform, Vector3 position, Camera camera) { return false; }
    }

    public class TMP_Settings : ScriptableObject
    {
        public static TMP_FontAsset defaultFontAsset { get; set; }
        public static TMP_SpriteAsset defaultSpriteAsset { get; set; }
        public static bool enableWordWrapping { get; set; } = true;
        public static bool enableKerning { get; set; } = true;
        public static float defaultFontSize { get; set; } = 36;
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected Material m_sharedMaterial;
        [SerializeField] protected float m_fontSize = 36;
        [SerializeField] protected float m_fontSizeMin = 18;
        [SerializeField] protected float m_fontSizeMax = 72;
        [SerializeField] protected bool m_enableAutoSizing;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected FontWeight m_fontWeight = FontWeight.Regular;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected bool m_isRichText = true;
        [SerializeField] protected bool m_enableWordWrapping = true;
        [SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        [SerializeField] protected Vector4 m_margin;
        [SerializeField] protected float m_characterSpacing;
        [SerializeField] protected float m_wordSpacing;
        [SerializeField] protected float m_lineSpacing;
        [SerializeField] protected float m_paragraphSpacing;
        [SerializeField] protected int m_maxVisibleCharacters = 99999;
        [SerializeField] protected int m_maxVisibleWords = 99999;
        [SerializeField] protected int m_maxVisibleLines = 99999;
        [SerializeField] protected int m_firstVisibleCharacter;
        [SerializeField] protected int m_pageToDisplay = 1;
        [SerializeField] protected TMP_SpriteAsset m_spriteAsset;
        [SerializeField] protected Color32 m_faceColor = new Color32(255, 255, 255, 255);
        [SerializeField] protected Color32 m_outlineColor = new Color32(0, 0, 0, 255);
        [SerializeField] protected float m_outlineWidth;
        [SerializeField] protected bool m_enableVertexGradient;
        [SerializeField] protected TMP_ColorGradient m_colorGradientPreset;
        [SerializeField] protected bool m_isRightToLeft;
        [SerializeField] protected bool m_parseCtrlCharacters = true;
        [SerializeField] protected bool m_enableKerning = true;
        [SerializeField] protected bool m_autoSizeTextContainer;

        protected TMP_TextInfo m_textInfo;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; havePropertiesChanged = true; }
        }

        public TMP_FontAsset font { get { return m_fontAsset; } set { m_fontAsset = value; } }
        public virtual Material fontSharedMaterial { get { return m_sharedMaterial; } set { m_sharedMaterial = value; } }
        public virtual Material fontMaterial { get { return m_sharedMaterial; } set { m_sharedMaterial = value; } }
        public virtual Material[] fontSharedMaterials { get { return new[] { m_sharedMaterial }; } set { m_sharedMaterial = value != null && value.Length > 0 ? value[0] : null; } }
        public virtual Material[] fontMaterials { get { return fontSharedMaterials; } set { fontSharedMaterials = value; } }
        public float fontSize { get { return m_fontSize; } set { m_fontSize = value; } }
        public float fontSizeMin { get { return m_fontSizeMin; } set { m_fontSizeMin = value; } }
        public float fontSizeMax { get { return m_fontSizeMax; } set { m_fontSizeMax = value; } }
        public bool enableAutoSizing { get { return m_enableAutoSizing; } set { m_enableAutoSizing = value; } }
        public FontStyles fontStyle { get { return m_fontStyle; } set { m_fontStyle = value; } }
        public FontWeight fontWeight { get { return m_fontWeight; } set { m_fontWeight = value; } }
        public bool isUsingBold { get { return (m_fontStyle & FontStyles.Bold) != 0; } }
        public TextAlignmentOptions alignment { get { return m_textAlignment; } set { m_textAlignment = value; } }
        public HorizontalAlignmentOptions horizontalAlignment
        {
            get { return (HorizontalAlignmentOptions)((int)m_textAlignment & 0xFF); }
            set { m_textAlignment = (TextAlignmentOptions)(((int)m_textAlignment & 0xFF00) | (int)value); }
        }
        public VerticalAlignmentOptions verticalAlignment
        {
            get { return (VerticalAlignmentOptions)((int)m_textAlignment & 0xFF00); }
            set { m_textAlignment = (TextAlignmentOptions)(((int)m_textAlignment & 0xFF) | (int)value); }
        }
        public bool richText { get { return m_isRichText; } set { m_isRichText = value; } }
        public bool enableWordWrapping { get { return m_enableWordWrapping; } set { m_enableWordWrapping = value; } }
        public TextWrappingModes textWrappingMode
        {
            get { return m_enableWordWrapping ? TextWrappingModes.Normal : TextWrappingModes.NoWrap; }
            set { m_enableWordWrapping = value == TextWrappingModes.Normal || value == TextWrappingModes.PreserveWhitespace; }
        }
        public TextOverflowModes overflowMode { get { return m_overflowMode; } set { m_overflowMode = value; } }
        public virtual Vector4 margin { get { return m_margin; } set { m_margin = value; } }
        public float characterSpacing { get { return m_characterSpacing; } set { m_characterSpacing = value; } }
        public float wordSpacing { get { return m_wordSpacing; } set { m_wordSpacing = value; } }
        public float lineSpacing { get { return m_lineSpacing; } set { m_lineSpacing = value; } }
        public float paragraphSpacing { get { return m_paragraphSpacing; } set { m_paragraphSpacing = value; } }
        public int maxVisibleCharacters { get { return m_maxVisibleCharacters; } set { m_maxVisibleCharacters = value; } }
        public int maxVisibleWords { get { return m_maxVisibleWords; } set { m_maxVisibleWords = value; } }
        public int maxVisibleLines { get { return m_maxVisibleLines; } set { m_maxVisibleLines = value; } }
        public int firstVisibleCharacter { get { return m_firstVisibleCharacter; } set { m_firstVisibleCharacter = value; } }
        public int pageToDisplay { get { return m_pageToDisplay; } set { m_pageToDisplay = value; } }
        public TMP_SpriteAsset spriteAsset { get { return m_spriteAsset; } set { m_spriteAsset = value; } }
        public Color32 faceColor { get { return m_faceColor; } set { m_faceColor = value; } }
        public Color32 outlineColor { get { return m_outlineColor; } set { m_outlineColor = value; } }
        public float outlineWidth { get { return m_outlineWidth; } set { m_outlineWidth = value; } }
        public bool enableVertexGradient { get { return m_enableVertexGradient; } set { m_enableVertexGradient = value; } }
        public TMP_ColorGradient colorGradientPreset { get { return m_colorGradientPreset; } set { m_colorGradientPreset = value; } }
        public bool isRightToLeftText { get { return m_isRightToLeft; } set { m_isRightToLeft = value; } }
        public bool parseCtrlCharacters { get { return m_parseCtrlCharacters; } set { m_parseCtrlCharacters = value; } }
        public bool enableKerning { get { return m_enableKerning; } set { m_enableKerning = value; } }
        public bool autoSizeTextContainer { get { return m_autoSizeTextContainer; } set { m_autoSizeTextContainer = value; } }
        public bool havePropertiesChanged { get; set; }
        public bool isTextOverflowing { get { return false; } }
        public bool isTextTruncated { get { return false; } }
        public float alpha { get { return color.a; } set { Color c = color; c.a = value; color = c; } }
        public bool isOrthographic { get; set; }
        public bool extraPadding { get; set; }
        public bool ignoreVisibility { get; set; }
        public TMP_Text linkedTextComponent { get; set; }

        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_textInfo == null)
                    m_textInfo = new TMP_TextInfo(this);
                return m_textInfo;
            }
        }

        // A simple measure: half the font size per character of the longest line, the font size per line.
        public virtual float preferredWidth { get { return GetPreferredValues(m_text).x; } }
        public virtual float preferredHeight { get { return GetPreferredValues(m_text).y; } }
        public float renderedWidth { get { return preferredWidth; } }
        public float renderedHeight { get { return preferredHeight; } }
        public Bounds bounds { get { return new Bounds(Vector3.zero, GetPreferredValues()); } }
        public Bounds textBounds { get { return bounds; } }
        public virtual float flexibleHeight { get { return -1; } }
        public virtual float flexibleWidth { get { return -1; } }
        public virtual float minWidth { get { return 0; } }
        public virtual float minHeight { get { return 0; } }
        public virtual int layoutPriority { get { return 0; } }

        public Vector2 GetPreferredValues() { return GetPreferredValues(m_text); }
        public Vector2 GetPreferredValues(float width, float height) { return GetPreferredValues(m_text); }
        public Vector2 GetPreferredValues(string text, float width, float height) { return GetPreferredValues(text); }

        public Vector2 GetPreferredValues(string text)
        {
            text = text ?? string.Empty;
            if (text.Length == 0)
                return Vector2.zero;
            string[] lines = text.Split('\n');
            int longest = 0;
            foreach (string l in lines)
                longest = Math.Max(longest, l.Length);
            return new Vector2(longest * m_fontSize * 0.5f, lines.Length * m_fontSize);
        }

        public string GetParsedText() { return m_text; }

        public TMP_TextInfo GetTextInfo(string text)
        {
            var info = new TMP_TextInfo(this);
            info.Fill(text);
            return info;
        }

        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            textInfo.Fill(m_text);
            havePropertiesChanged = false;
        }

        public virtual void UpdateMeshPadding() { }
        public virtual void UpdateVertexData() { }
        public virtual void ComputeMarginSize() { }
        public virtual void ClearMesh() { }
        public void SetAllDirty(bool _) { SetAllDirty(); }

        public void SetText(string sourceText) { text = sourceText; }
        public void SetText(string sourceText, bool syncTextInputBox) { text = sourceText; }
        public void SetText(string sourceText, float arg0) { SetText(sourceText, new[] { arg0 }); }
        public void SetText(string sourceText, float arg0, float arg1) { SetText(sourceText, new[] { arg0, arg1 }); }
        public void SetText(string sourceText, float arg0, float arg1, float arg2) { SetText(sourceText, new[] { arg0, arg1, arg2 }); }
        public void SetText(System.Text.StringBuilder sourceText) { text = sourceText != null ? sourceText.ToString() : string.Empty; }
        public void SetText(char[] sourceText) { text = sourceText != null ? new string(sourceText) : string.Empty; }

        // {i} or {i:N} takes argument i with N decimals.
        private void SetText(string sourceText, float[] args)
        {
            if (sourceText == null) { text = string.Empty; return; }
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < sourceText.Length; i++)
            {
                char c = sourceText[i];
                int close = c == '{' ? sourceText.IndexOf('}', i) : -1;
                if (close > i)
                {
                    string inner = sourceText.Substring(i + 1, close - i - 1);
                    string[] parts = inner.Split(':');
                    int index;
                    if (int.TryParse(parts[0], out index) && index >= 0 && index < args.Length)
                    {
                        int decimals = 0;
                        if (parts.Length > 1)
                        {
                            string d = parts[1].Trim();
                            if (!int.TryParse(d, out decimals))
                                decimals = d.Contains(".") ? d.Length - d.IndexOf('.') - 1 : 0;
                        }
                        sb.Append(args[index].ToString("F" + decimals, System.Globalization.CultureInfo.InvariantCulture));
                        i = close;
                        continue;
                    }
                }
                sb.Append(c);
            }
            text = sb.ToString();
        }
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public class TextMeshProUGUI : TMP_Text, ILayoutElement
    {
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public override Material materialForRendering { get { return fontSharedMaterial; } }
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(MeshRenderer))]
    [RequireComponent(typeof(MeshFilter))]
    public class TextMeshPro : TMP_Text
    {
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public MeshFilter meshFilter { get { return GetComponent<MeshFilter>(); } }
    }
}
