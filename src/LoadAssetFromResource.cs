/*
 * Looks up assets by name in a list of categories, each holding prefabs, materials, audio clips,
 * shake presets and camera profiles. The category named Other is found once in the constructor and
 * serves the FromOther shortcuts. The other lookups search either one named category or every
 * category in list order, and return the first exact name match. Misses return null, and several
 * of them also write an error to the Unity log.
 */
using UnityEngine;
using MilkShake;
using System.Collections.Generic;
using System.Linq;
using System;
public class LoadAssetFromResource 
{
    public List<PrefabsLoadByCategory> PrefabsLoadByCategory { get; private set; }
    private PrefabsLoadByCategory _other { get;  set; }
    public LoadAssetFromResource(List<PrefabsLoadByCategory> assetsLoad)
    {
        PrefabsLoadByCategory =assetsLoad;
        // Stays null when no category is named Other, and the FromOther methods need it to exist.
        _other = PrefabsLoadByCategory.Find(x => x.name == "Other");
    }

    //Search in other category for material
    public Material GetMaterialFromOther(string nameOfMaterial)
    {
        foreach (Material item in _other.ListOfMaterials)
        {
            if (item.name == nameOfMaterial)
            {
                // Returns a new Material copied from the stored one, so callers can change it
                // without touching the shared asset.
                return new Material(item); ;
            }
        }
        return null;
    }

    //Search in other category for audio clip
    public AudioClip GetAudioClipFromOther(string nameOfClip)
    {
        foreach (AudioClip item in _other.ListOfAudios)
        {
            if (item.name == nameOfClip)
            {
                return item; ;
            }
        }
        return null;
    }

    /// <summary>
    /// With no category, categories are tried in list order and the first match wins. With an
    /// unknown category, an error is logged and null is returned.
    /// </summary>
    public AudioClip GetAudioClip(string nameOfClip, string category = null)
    {
        AudioClip ret = null;
        if (category == null)
        {
            foreach (PrefabsLoadByCategory item in PrefabsLoadByCategory)
            {
                ret = item.ListOfAudios.Find(x => x.name == nameOfClip);
                if (ret != null)
                {
                    return ret;
                }
            }
        }
        else
        {
            PrefabsLoadByCategory cat = PrefabsLoadByCategory.Find(x => x.name == category);

            if (cat == null)
            {
                Debug.LogError("Save file manager: Cant find category: " + category + " for object: " + nameOfClip);
                return ret;
            }
            ret = cat.ListOfAudios.Find(x => x.name == nameOfClip);
        }

        return ret;
    }

    //Search in other category for shake preset
    public ShakePreset GetShakerPresetFromOther(string nameOfPreset)
    {
       // Returns null when no preset in Other has that exact name.
       return   _other.ListShakePresets.Find(x => x.name == nameOfPreset); 
       
    }

    public List<GameObject> GetAllGOFromCategory(string category)
    {
        if (string.IsNullOrEmpty(category))
        {
            return null;
        }

        PrefabsLoadByCategory cat = PrefabsLoadByCategory.Find(x => x.name == category);

        if (cat == null)
        {
            Debug.LogError("Get All go from category, there is no category: " + category);
            return null;
        }

        // Returns the category's own list rather than a copy, so changes made by the caller show
        // up in later lookups.
        return cat.ListOfPrefabs;
    }

    public GameObject SearchPrefabBaseByName(string nameOfPrefab, string category = null)
    {
        if (string.IsNullOrEmpty(nameOfPrefab))
        {
            return null;
        }
        GameObject ret = null;
        if (category == null)
        {
            foreach (PrefabsLoadByCategory item in PrefabsLoadByCategory)
            {
                ret = item.ListOfPrefabs.Find(x => x.name == nameOfPrefab);
                if (ret != null)
                {
                    return ret;
                }
            }
        }
        else
        {
            PrefabsLoadByCategory cat = PrefabsLoadByCategory.Find(x => x.name == category);

            if (cat == null)
            {
                Debug.LogError("Save file manager: Cant find category: " + category + " for object: " + nameOfPrefab);
                // An unknown category returns here, before the underscore fallback below can run.
                return ret;
            }
            ret = cat.ListOfPrefabs.Find(x => x.name == nameOfPrefab);
        }

        // For Chest_01, the part before the first underscore, Chest, is searched in every
        // category, even when a category was given. A name without an underscore just repeats the
        // full-name search over all categories.
        if (ret == null)
        {
            //Filtering names for different variants of prefab during load, for example - when we load Chest01 when it was in the scene and now we dont need to 
            //load same asset again- we need to find parent from chest prefab which if Chest - we can check it by spliting name by "_"
            string[] split = nameOfPrefab.Split('_');
            string fixedName = split[0];

            foreach (PrefabsLoadByCategory item in PrefabsLoadByCategory)
            {
                ret = item.ListOfPrefabs.Find(x => x.name == fixedName);
                if (ret != null)
                {
                    return ret;
                }
            }
        }


        if (ret == null)
        {
            Debug.LogError("Save file manager: Cant find prefab for name: " + nameOfPrefab + " in all categories");
        }
        return ret;

    }

    public GameObject SearchPrefabContainsName(string contName, string category)
    {

        if (string.IsNullOrEmpty(contName))
        {
            return null;
        }

        GameObject ret = null;

        // Takes the first prefab whose name contains contName as a substring; category must name
        // an existing category for the lookup to run.
        ret = PrefabsLoadByCategory.Find(x => x.name == category).ListOfPrefabs.Find(x => x.name.Contains(contName));

        return ret;
    }
    public CameraProfile SearchCameraProfileByName(string nameOfProfile, string category)
    {
        if (string.IsNullOrEmpty(nameOfProfile))
        {
            return null;
        }
        CameraProfile ret = null;
        if (category == null)
        {
            foreach (PrefabsLoadByCategory item in PrefabsLoadByCategory)
            {
                ret = item.ListCameraProfiles.Find(x => x.name == nameOfProfile);
                if (ret != null)
                {
                    return ret;
                }
            }
        }
        else
        {
            PrefabsLoadByCategory cat = PrefabsLoadByCategory.Find(x => x.name == category);

            if (cat == null)
            {
                Debug.LogError("Save file manager: Cant find category: " + category + " for camera profile: " + nameOfProfile);
                return ret;
            }
            ret = cat.ListCameraProfiles.Find(x => x.name == nameOfProfile);
        }
        // Unlike the prefab search, profiles get no underscore fallback.
        if (ret == null)
        {
            Debug.LogError("Save file manager: Cant find profile for name: " + nameOfProfile + " in all categories");
        }
        return ret;
    }

}
