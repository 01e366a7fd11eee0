using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Helpers shared by the scripts: reading and writing the save strings, scene searches, bounds,
/// randomness, layer masks, text formatting and debug output.
/// Save strings are written by plain concatenation, so floats come in the writer's culture
/// (the reader takes both '.' and ','), vectors as "(x, y, z)" and bools as "True"/"False".
/// </summary>
public static class Utils
{
    #region Layers
    // Masks are worked out from the layer names on each use.
    public static int ms_iLayerMask_Terrain => LayerMask.GetMask("Terrain");
    // What a placed or spawned object must not overlap.
    public static int ms_iLayerMask_Placement => LayerMask.GetMask("Default", "Item", "Building", "Character", "Animal");
    // What an object can be put down on.
    public static int ms_iLayerMask_Putdown => LayerMask.GetMask("Default", "Terrain", "Building", "Item");
    // Solid surfaces, for flat objects that may rest on other items.
    public static int ms_iLayerMask_Physical => LayerMask.GetMask("Default", "Terrain", "Building");
    // Trees and logs that tools can chop.
    public static int ms_iLayerMask_Choppable => LayerMask.GetMask("Default", "Item");
    public static int ms_iLayerMask_Animals => LayerMask.GetMask("Animal");
    // What may not stand on a fast travel arrival spot.
    public static int ms_iLayerMask_FastTravelObstacle => LayerMask.GetMask("Default", "Item", "Building", "Animal");
    // What a towed object is dragged along.
    public static int ms_iLayerMask_TowingObjects => LayerMask.GetMask("Terrain", "Default", "Building");
    public static int ItemLayer => LayerMask.GetMask("Item");

    public static bool IsInLayerMask(int iLayer, LayerMask mask)
    {
        return (mask.value & (1 << iLayer)) != 0;
    }

    public static string GetOutlineIgnoreTag()
    {
        return "IgnoreOutline";
    }
    #endregion

    #region Save strings
    /// <summary>
    /// Reads a float written by concatenation in any culture: the current one first, then with
    /// either '.' or ',' as the decimal mark. Null or empty text reads as 0; other text that is no
    /// number throws a FormatException.
    /// </summary>
    public static float GetFloat(this string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return 0f;
        }
        s = s.Trim();
        float f;
        if (float.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out f))
        {
            return f;
        }
        return float.Parse(s.Replace(',', '.').Replace('\u2212', '-'), NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Reads an int; a number with a fraction is cut to its whole part. Null or empty text reads
    /// as 0; other text that is no number throws a FormatException.
    /// </summary>
    public static int GetInt(this string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return 0;
        }
        s = s.Trim();
        int i;
        if (int.TryParse(s, NumberStyles.Integer, CultureInfo.CurrentCulture, out i))
        {
            return i;
        }
        if (int.TryParse(s.Replace('\u2212', '-'), NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
        {
            return i;
        }
        return (int)GetFloat(s);
    }

    public static int StringToInt(this string s)
    {
        return GetInt(s);
    }

    /// <summary>
    /// True for the text of a true bool ("True", any case) and for "1".
    /// </summary>
    public static bool IsTrue(this string s)
    {
        if (s == null)
        {
            return false;
        }
        s = s.Trim();
        return s == "1" || string.Equals(s, bool.TrueString, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// True for "On" (any case) and for what IsTrue takes.
    /// </summary>
    public static bool IsOn(this string s)
    {
        return s != null && (string.Equals(s.Trim(), "On", StringComparison.OrdinalIgnoreCase) || IsTrue(s));
    }

    /// <summary>
    /// The text between the first sOpen and the next sClose after it, e.g. "Basic>" and "<Basic".
    /// Empty when either is missing.
    /// </summary>
    public static string ExtractString(this string s, string sOpen, string sClose)
    {
        if (string.IsNullOrEmpty(s))
        {
            return "";
        }
        int iStart = s.IndexOf(sOpen, StringComparison.Ordinal);
        if (iStart < 0)
        {
            return "";
        }
        iStart += sOpen.Length;
        int iEnd = s.IndexOf(sClose, iStart, StringComparison.Ordinal);
        if (iEnd < 0)
        {
            return "";
        }
        return s.Substring(iStart, iEnd - iStart);
    }

    /// <summary>
    /// Reads a vector as Vector3.ToString writes it, "(x, y, z)"; the brackets may be left out.
    /// </summary>
    public static Vector3 StringToVector3(this string s)
    {
        s = s.Trim();
        if (s.StartsWith("(") && s.EndsWith(")"))
        {
            s = s.Substring(1, s.Length - 2);
        }
        string[] parts = s.Split(new string[] { ", " }, StringSplitOptions.None);
        if (parts.Length != 3)
        {
            parts = s.Split(',');
        }
        return new Vector3(GetFloat(parts[0]), GetFloat(parts[1]), GetFloat(parts[2]));
    }

    // Each CheckParamWithIndex sets the value from parts[iIndex] and returns true when that part
    // exists and reads as the value's type; otherwise the value is kept and it returns false.
    public static bool CheckParamWithIndex(ref string value, string[] parts, int iIndex)
    {
        if (parts == null || iIndex < 0 || iIndex >= parts.Length)
        {
            return false;
        }
        value = parts[iIndex];
        return true;
    }

    public static bool CheckParamWithIndex(ref int value, string[] parts, int iIndex)
    {
        string s = null;
        int i;
        if (!CheckParamWithIndex(ref s, parts, iIndex)
            || !(int.TryParse(s, NumberStyles.Integer, CultureInfo.CurrentCulture, out i) || int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)))
        {
            return false;
        }
        value = i;
        return true;
    }

    public static bool CheckParamWithIndex(ref float value, string[] parts, int iIndex)
    {
        string s = null;
        float f;
        if (!CheckParamWithIndex(ref s, parts, iIndex)
            || !(float.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out f) || float.TryParse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out f)))
        {
            return false;
        }
        value = f;
        return true;
    }

    public static bool CheckParamWithIndex(ref bool value, string[] parts, int iIndex)
    {
        string s = null;
        bool b;
        if (!CheckParamWithIndex(ref s, parts, iIndex) || !bool.TryParse(s, out b))
        {
            return false;
        }
        value = b;
        return true;
    }

    public static bool CheckParamWithIndex(ref byte value, string[] parts, int iIndex)
    {
        string s = null;
        byte b;
        if (!CheckParamWithIndex(ref s, parts, iIndex) || !byte.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out b))
        {
            return false;
        }
        value = b;
        return true;
    }

    /// <summary>
    /// Dates are written with the culture the game keeps for them (invariant for new saves) and
    /// read back with the same one.
    /// </summary>
    public static string DateTimeToString(DateTime date, CultureInfo culture)
    {
        return date.ToString(culture ?? CultureInfo.InvariantCulture);
    }

    public static string DateTimeToStringUniversal(DateTime date)
    {
        return DateTimeToString(date, CultureInfo.InvariantCulture);
    }

    public static DateTime StringToDateTime(string s, CultureInfo culture)
    {
        return DateTime.Parse(s, culture ?? CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The index of the first unused (null) entry, or -1 when every entry is used.
    /// </summary>
    public static int SearchFirstFreeSpaceStringArray(string[] array)
    {
        for (int i = 0; i < array.Length; i++)
        {
            if (array[i] == null)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Joins the entries back with sBetween, undoing a Split on it.
    /// </summary>
    public static string GetStringFromArrayWithBetween(string[] array, string sBetween)
    {
        return string.Join(sBetween, array);
    }
    #endregion

    #region Text
    /// <summary>
    /// Game seconds as hours and minutes, e.g. 5400 gives "1h 30m".
    /// </summary>
    public static string TimeToStringHM(float fSeconds)
    {
        int iMinutes = Mathf.Max(0, Mathf.CeilToInt(fSeconds / 60f));
        return (iMinutes / 60) + "h " + (iMinutes % 60).ToString("00") + "m";
    }

    /// <summary>
    /// Game seconds as a clock, e.g. 5400 gives "01:30".
    /// </summary>
    public static string TimeToStringHM2(float fSeconds)
    {
        int iMinutes = Mathf.Max(0, Mathf.CeilToInt(fSeconds / 60f));
        return (iMinutes / 60).ToString("00") + ":" + (iMinutes % 60).ToString("00");
    }

    /// <summary>
    /// Game seconds as days and hours, e.g. 183600 gives "2d 3h".
    /// </summary>
    public static string TimeToStringDH(float fSeconds)
    {
        int iHours = Mathf.Max(0, Mathf.CeilToInt(fSeconds / 3600f));
        return (iHours / 24) + "d " + (iHours % 24) + "h";
    }

    /// <summary>
    /// Seconds as minutes, seconds and milliseconds, e.g. 83.25 gives "01:23.250".
    /// </summary>
    public static string TimeToStringMilisecs(float fSeconds)
    {
        int iMilisecs = Mathf.Max(0, Mathf.RoundToInt(fSeconds * 1000f));
        return (iMilisecs / 60000).ToString("00") + ":" + (iMilisecs / 1000 % 60).ToString("00") + "." + (iMilisecs % 1000).ToString("000");
    }

    public static void ShowTimeInMs(float fSeconds, string sLabel)
    {
        Debug.Log(string.Format("{0}: {1} ms", sLabel, fSeconds * 1000f));
    }

    /// <summary>
    /// Groups the digits by three with spaces, e.g. 1234567 gives "1 234 567".
    /// </summary>
    public static string IntToStringWithSpaces(int i)
    {
        NumberFormatInfo nfi = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
        nfi.NumberGroupSeparator = " ";
        return i.ToString("#,0", nfi);
    }

    public static void DebugRed(string s)
    {
        DebugColor(s, "red");
    }

    public static void DebugGreen(string s)
    {
        DebugColor(s, "green");
    }

    public static void DebugColor(string s, string sColor)
    {
        Debug.Log("<color=" + sColor + ">" + s + "</color>");
    }
    #endregion

    #region Maths and chance
    /// <summary>
    /// True with the given chance in percent.
    /// </summary>
    public static bool Chance(int iPercent)
    {
        return UnityEngine.Random.Range(0, 100) < iPercent;
    }

    public static int ClampInt(int i, int iMin, int iMax)
    {
        return i < iMin ? iMin : (i > iMax ? iMax : i);
    }

    /// <summary>
    /// A number between the two bounds (in either order), negative half of the time.
    /// </summary>
    public static float RandomNumberInRangeWithRandomSign(float fA, float fB)
    {
        float f = UnityEngine.Random.Range(Mathf.Min(fA, fB), Mathf.Max(fA, fB));
        return Chance(50) ? f : -f;
    }

    /// <summary>
    /// A vector whose components each lie between -fRange and fRange.
    /// </summary>
    public static Vector3 RandomVector(float fRange)
    {
        return new Vector3(UnityEngine.Random.Range(-fRange, fRange), UnityEngine.Random.Range(-fRange, fRange), UnityEngine.Random.Range(-fRange, fRange));
    }

    /// <summary>
    /// v moved by up to fRange along each axis.
    /// </summary>
    public static Vector3 RandomizeVector(Vector3 v, float fRange)
    {
        return v + RandomVector(fRange);
    }

    /// <summary>
    /// Turns v around vAxis by a random angle of up to fMaxAngle degrees either way.
    /// </summary>
    public static void RandomRotateVector(ref Vector3 v, Vector3 vAxis, float fMaxAngle)
    {
        v = Quaternion.AngleAxis(UnityEngine.Random.Range(-fMaxAngle, fMaxAngle), vAxis) * v;
    }

    /// <summary>
    /// A sound of power fPower is heard up to fPower units away, fading linearly to 0 there.
    /// </summary>
    public static float SoundVolumeAt(float fDistance, float fPower)
    {
        if (fPower <= 0f)
        {
            return 0f;
        }
        return Mathf.Clamp01(1f - fDistance / fPower);
    }

    /// <summary>
    /// Whether the season lies in the period from iBegin to iEnd, both included; a period whose
    /// end comes before its begin runs over the turn of the year.
    /// </summary>
    public static bool CheckIfInSeasonPeriod(int iSeason, int iBegin, int iEnd)
    {
        if (iBegin <= iEnd)
        {
            return iSeason >= iBegin && iSeason <= iEnd;
        }
        return iSeason >= iBegin || iSeason <= iEnd;
    }

    /// <summary>
    /// The world point as a texel of the terrain's splat (alpha) map, in x and z.
    /// </summary>
    public static Vector3 ConvertToSplatMapCoordinate(ref Vector3 vWorldPos, ref Terrain terrain)
    {
        TerrainData data = terrain.terrainData;
        Vector3 vLocal = vWorldPos - terrain.transform.position;
        return new Vector3(vLocal.x / data.size.x * data.alphamapWidth, 0f, vLocal.z / data.size.z * data.alphamapHeight);
    }
    #endregion

    #region Physics
    public static RaycastHit GetClosestRaycastHit(ref RaycastHit[] hits)
    {
        RaycastHit closest = default(RaycastHit);
        float fClosest = float.MaxValue;
        for (int i = 0; i < hits.Length; i++)
        {
            if (hits[i].distance < fClosest)
            {
                fClosest = hits[i].distance;
                closest = hits[i];
            }
        }
        return closest;
    }

    /// <summary>
    /// The closest hit, where trigger colliders come only after every solid one, unless they are
    /// on the mask or carry the tag.
    /// </summary>
    public static RaycastHit GetClosestRaycastHitTriggerLater(ref RaycastHit[] hits, LayerMask mask, string sTag)
    {
        RaycastHit closest = default(RaycastHit);
        float fClosest = float.MaxValue;
        bool bFound = false;
        for (int i = 0; i < hits.Length; i++)
        {
            Collider col = hits[i].collider;
            bool bCounts = col == null || !col.isTrigger || IsInLayerMask(col.gameObject.layer, mask) || col.CompareTag(sTag);
            if (bCounts && hits[i].distance < fClosest)
            {
                fClosest = hits[i].distance;
                closest = hits[i];
                bFound = true;
            }
        }
        return bFound ? closest : GetClosestRaycastHit(ref hits);
    }

    public static void ZeroRigidbody(Rigidbody rb)
    {
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
    }

    /// <summary>
    /// True when nothing placed stands on the straight way between the two points, raised by
    /// fHeight.
    /// </summary>
    public static bool CheckWayForObstacles(Vector3 vFrom, Vector3 vTo, float fHeight)
    {
        Vector3 vStart = vFrom + Vector3.up * fHeight;
        Vector3 vWay = vTo - vFrom;
        return !Physics.Raycast(vStart, vWay.normalized, vWay.magnitude, ms_iLayerMask_Placement, QueryTriggerInteraction.Ignore);
    }

    /// <summary>
    /// True when nothing placed stands at the point.
    /// </summary>
    public static bool CheckDestinationForObstacles(Vector3 vPos)
    {
        return Physics.OverlapSphere(vPos + Vector3.up * 0.5f, 0.3f, ms_iLayerMask_Placement, QueryTriggerInteraction.Ignore).Length == 0;
    }
    #endregion

    #region Hierarchy and scene
    /// <summary>
    /// The first transform named sName among tParent and all below it, depth first; null if none.
    /// </summary>
    public static Transform FindTransform(this Transform tParent, string sName)
    {
        if (tParent == null)
        {
            return null;
        }
        if (tParent.name == sName)
        {
            return tParent;
        }
        for (int i = 0; i < tParent.childCount; i++)
        {
            Transform found = FindTransform(tParent.GetChild(i), sName);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    public static Transform GetClosestTo(Vector3 vPos, ref List<Transform> transforms)
    {
        Transform closest = null;
        float fClosest = float.MaxValue;
        foreach (Transform t in transforms)
        {
            float fDist = (t.position - vPos).sqrMagnitude;
            if (fDist < fClosest)
            {
                fClosest = fDist;
                closest = t;
            }
        }
        return closest;
    }

    /// <summary>
    /// Destroys every child of t but tExcept.
    /// </summary>
    public static void DestroyChildrenOf(Transform t, Transform tExcept = null)
    {
        for (int i = t.childCount - 1; i >= 0; i--)
        {
            Transform child = t.GetChild(i);
            if (child != tExcept)
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }
    }

    public static void DestroyComponentsInChildrenOf<T>(Transform t) where T : Component
    {
        foreach (T component in t.GetComponentsInChildren<T>(true))
        {
            UnityEngine.Object.Destroy(component);
        }
    }

    /// <summary>
    /// The components of type T on t and everything below it, inactive ones too.
    /// </summary>
    public static List<T> GetComponentsOfTypeInParentAndChildren<T>(Transform t)
    {
        return new List<T>(t.GetComponentsInChildren<T>(true));
    }

    /// <summary>
    /// Every game object of the loaded scenes, inactive ones too, in hierarchy order.
    /// </summary>
    public static List<GameObject> FindAllGameObjectsInScene()
    {
        List<GameObject> list = new List<GameObject>();
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            Scene scene = SceneManager.GetSceneAt(i);
            if (!scene.isLoaded)
            {
                continue;
            }
            foreach (GameObject root in scene.GetRootGameObjects())
            {
                foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
                {
                    list.Add(t.gameObject);
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Every component of the loaded scenes that is a T (a class or an interface), inactive ones
    /// too, in hierarchy order.
    /// </summary>
    public static List<T> FindAllObjectsOfTypeInScene<T>()
    {
        List<T> list = new List<T>();
        foreach (GameObject go in FindAllGameObjectsInScene())
        {
            foreach (Component c in go.GetComponents<Component>())
            {
                if (c is T t)
                {
                    list.Add(t);
                }
            }
        }
        return list;
    }

    public static GameObject FindGameObjectInArrayByName(GameObject[] array, string sName)
    {
        foreach (GameObject go in array)
        {
            if (go != null && go.name == sName)
            {
                return go;
            }
        }
        return null;
    }

    /// <summary>
    /// The bounds of the renderers below go, in go's own space (relative to its pivot, unrotated
    /// and unscaled): min and max are set to their corners, or to zero when go renders nothing.
    /// </summary>
    public static void GetExtentsOf(GameObject go, ref Vector3 vMin, ref Vector3 vMax)
    {
        bool bAny = false;
        Transform t = go.transform;
        foreach (Renderer r in go.GetComponentsInChildren<Renderer>())
        {
            Bounds b = r.bounds;
            for (int i = 0; i < 8; i++)
            {
                Vector3 vCorner = b.center + Vector3.Scale(b.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                Vector3 vLocal = Quaternion.Inverse(t.rotation) * (vCorner - t.position);
                if (!bAny)
                {
                    vMin = vMax = vLocal;
                    bAny = true;
                }
                else
                {
                    vMin = Vector3.Min(vMin, vLocal);
                    vMax = Vector3.Max(vMax, vLocal);
                }
            }
        }
        if (!bAny)
        {
            vMin = vMax = Vector3.zero;
        }
    }

    public static bool AnimatorControllerHasParameter(string sName, Animator animator)
    {
        if (animator == null)
        {
            return false;
        }
        foreach (AnimatorControllerParameter param in animator.parameters)
        {
            if (param.name == sName)
            {
                return true;
            }
        }
        return false;
    }
    #endregion

    #region Gizmos
    /// <summary>
    /// Outlines a rectangle of fWidth along tCenter's right and fLength along its forward.
    /// </summary>
    public static void DrawGizmosRect(Transform tCenter, float fWidth, float fLength, Color color)
    {
        Vector3 vRight = tCenter.right * (fWidth * 0.5f);
        Vector3 vForward = tCenter.forward * (fLength * 0.5f);
        Vector3 c = tCenter.position;
        Gizmos.color = color;
        Gizmos.DrawLine(c - vRight - vForward, c + vRight - vForward);
        Gizmos.DrawLine(c + vRight - vForward, c + vRight + vForward);
        Gizmos.DrawLine(c + vRight + vForward, c - vRight + vForward);
        Gizmos.DrawLine(c - vRight + vForward, c - vRight - vForward);
    }
    #endregion
}
