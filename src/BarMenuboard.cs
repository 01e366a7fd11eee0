/*
 * Builds a world-space price board from BarMenu data by cloning a hidden entry template, one
 * TextMesh row per item, listing drinks, then food, then the rest. Entries fill two columns of
 * m_iMaxPerColumn rows, and the last possible slot shows a localized "and more" line instead of an
 * item. Every refresh first destroys the previous rows and the icon materials cloned for them, so
 * entries and materials never pile up.
 */
using System.Collections.Generic;
using UnityEngine;

public class BarMenuboard : MonoBehaviour
{
    [SerializeField]
    int m_iMaxPerColumn = 9;
    [SerializeField]
    float m_fSpacingX = 1f;
    [SerializeField]
    float m_fSpacingY = 0.15f;
    [SerializeField]
    float m_fEntryScaleMul = 1f;

    [SerializeField]
    GameObject m_EntryTemplate;

    List<GameObject> m_Entries = new List<GameObject>();
    List<Material> m_TempIconMats = new List<Material>();


    void Awake()
    {
        // The template only serves as a source for clones; each clone is activated when it is
        // added.
        m_EntryTemplate.SetActive(false);
    }

    void Refresh()
    {
        BarManager.Instance.RefreshMenuFor(null);
        RefreshWithMenu(BarManager.Instance.Menu);
    }

    public void RefreshWithMenu(BarMenu menu)
    {
        Clear();

        for (int a = 0; a < menu.GetEntriesCount(ConsumableType.Liquid); a++)
        {
            ItemData data = menu.GetEntry(ConsumableType.Liquid, a);
            AddEntry(data.Icon, data.NameLocalized, data.Price);
        }
        for (int a = 0; a < menu.GetEntriesCount(ConsumableType.Food); a++)
        {
            ItemData data = menu.GetEntry(ConsumableType.Food, a);
            AddEntry(data.Icon, data.NameLocalized, data.Price);
        }
        for (int a = 0; a < menu.GetEntriesCount(ConsumableType.None); a++)
        {
            ItemData data = menu.GetEntry(ConsumableType.None, a);
            AddEntry(data.Icon, data.NameLocalized, data.Price);
        }
    }

    void Clear()
    {
        for (int a = 0; a < m_Entries.Count; a++)
        {
            Destroy(m_Entries[a]);
        }
        m_Entries.Clear();

        for (int a = 0; a < m_TempIconMats.Count; a++)
        {
            Destroy(m_TempIconMats[a]);
        }
        m_TempIconMats.Clear();
    }

    void AddEntry(Sprite icon, string sLocalizedName, int iPrice)
    {
        // With the default of 9 per column the board holds 18 rows: items 0 to 8 go in the first
        // column, 9 to 16 in the second, and row 17 always becomes the "and more" line, even when
        // exactly 18 items exist; later items are skipped.
        if (m_Entries.Count >= 2 * m_iMaxPerColumn)
        {
            return;
        }

        GameObject go = Instantiate(m_EntryTemplate);
        go.name = "Entry_" + m_Entries.Count;
        go.transform.parent = this.transform;
        go.transform.localEulerAngles = m_EntryTemplate.transform.localEulerAngles;
        go.transform.localPosition = m_EntryTemplate.transform.localPosition;
        go.transform.localScale *= m_fEntryScaleMul;
        go.SetActive(true);

        if (m_Entries.Count < m_iMaxPerColumn)
        {
            // Translate in Space.Self moves along the entry's own axes, which are copied from the
            // template, so the columns follow the board's tilt; row 3 sits 0.45 below the first
            // with the default 0.15 spacing.
            go.transform.Translate(0f, -m_fSpacingY * m_Entries.Count, 0f, Space.Self);
        }
        else
        {
            go.transform.Translate(m_fSpacingX, -m_fSpacingY * (m_Entries.Count - m_iMaxPerColumn), 0f, Space.Self);
        }

        if (m_Entries.Count == 2 * m_iMaxPerColumn - 1)
        {
            // hide icon
            go.transform.Find("Icon").gameObject.SetActive(false);
            // assign "and more..." text
            go.transform.Find("Name").GetComponent<TextMesh>().text = LocalizedTexts.Get("MenuAndEvenMore");
            // clear price
            go.transform.Find("Price").GetComponent<TextMesh>().text = "";
        }
        else
        {
            // set icon, name and price
            Transform t = go.transform.Find("Icon");
            SetIconMat(t.GetComponent<Renderer>(), icon.texture);
            // name
            if (sLocalizedName.Length > 20)
            {
                sLocalizedName = sLocalizedName.Substring(0, 20) + "...";
            }
            t = go.transform.Find("Name");
            t.GetComponent<TextMesh>().text = sLocalizedName;
            // price
            t = go.transform.Find("Price");
            t.GetComponent<TextMesh>().text = "" + iPrice;
        }

        m_Entries.Add(go);
    }

    void SetIconMat(Renderer r, Texture tex)
    {
        // Each icon gets its own material copy so entries can show different textures; the copy is
        // tracked so Clear can destroy it with its row.
        Material mat = new Material(r.material);
        mat.SetTexture("_MainTex", tex);
        r.material = mat;
        m_TempIconMats.Add(mat);
    }
}
