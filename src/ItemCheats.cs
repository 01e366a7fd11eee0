/*
 * Inventory cheats that give the player fixed bundles of items. Most actions pass an item name and
 * a count to AddToInventory, which resolves the name through SaveFileManager and skips any name
 * that resolves to nothing. The clothing action instead loads every clothing asset from Resources.
 * Bundles overlap, for example Sugar, Yeast, Jar and Bottle, so running several actions adds up
 * their counts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemCheats : CheatCategory
{
    public override string GetNameOfCategory
    {
        get { return "Items"; }
    }

    /// <summary>
    /// Unlike the nameof labels in the other categories, these labels are free display text, and a
    /// count in a label such as "Sugar x10" must be kept in step with the count in the method by
    /// hand.
    /// </summary>
    public override List<(string, Action)> ReturnActions()
    {
        return new List<(string, Action)>()
        {
            ("Firewood", AddFirewood),
            ("Baking", AddBakingStuff),
            ("Animal feed", AddFeedingStuff),
            ("Sugar x10", AddSugar),
            ("Flour x10", AddFlour),
            ("Fuel x10", AddFuel),
            ("All Clothing", AddAllClothing),
            ("Sewing", AddSewingStuff),
            ("Heap stuff", AddHeapStuff),
            ("Stimpacks x6", AddStimpacksToInventory),
            ("Distilling", AddDistilleryAndAlcoholHelperToEQ),
            ("BeerBrewing", AddBeerBrewingToEQ),
            ("WineMaking", AddWineMakingToEQ),
            ("Bottles x20", AddBottles),
            ("Seeds", AddSeeds),
            ("Planters", AddPlanters),
            ("Veggies", AddVeggies)
        };
    }

    /// <summary>
    /// Ten logs each time it is run, while the distilling bundle separately adds twenty.
    /// </summary>
    private void AddFirewood()
    {
        AddToInventory("FirewoodLog", 10);
    }

    /// <summary>
    /// The bundle is grouped into dough and leavening, then base ingredients and fruit, then
    /// seasoning and dairy.
    /// </summary>
    private void AddBakingStuff()
    {
        AddToInventory("SourdoughStarter", 3);
        AddToInventory("SourdoughReady", 3);
        AddToInventory("YeastdoughReady", 3);
        AddToInventory("YeastdoughStarter", 3);
        AddToInventory("Yeast", 3);

        AddToInventory("Flour", 10);
        AddToInventory("Butter", 4);
        AddToInventory("Egg", 10);
        AddToInventory("Apple", 5);
        AddToInventory("Blueberry", 1);
        AddToInventory("Strawberry", 1);
        AddToInventory("Raspberries", 1);

        AddToInventory("Salt", 4);
        AddToInventory("Sugar", 3);
        AddToInventory("Milk", 3);
    }

    private void AddFeedingStuff()
    {
        AddToInventory("CatFeeder", 2);
        AddToInventory("DogFeeder", 2);
        AddToInventory("PoultryMeat", 10);
        AddToInventory("FishMeat", 10);
    }

    private void AddSugar()
    {
        AddToInventory("Sugar", 10);
    }

    private void AddFlour()
    {
        AddToInventory("Flour", 10);
    }

    private void AddFuel()
    {
        AddToInventory("Fuel", 10);
    }

    /// <summary>
    /// Resources.LoadAll returns every ItemData asset under the ItemsDatas/Clothing folder of a
    /// Resources directory, so new clothing assets placed there are picked up without any change
    /// here.
    /// </summary>
    private void AddAllClothing()
    {
        ItemData[] clothingList = Resources.LoadAll<ItemData>("ItemsDatas/Clothing");
        for (int i = 0; i < clothingList.Length; i++)
        {
            // Assets are excluded by their asset name, and only an exact match on "Backpack" is
            // left out.
            if (clothingList[i].name != "Backpack")
            {
                // One copy of each clothing item is added.
                Player.Instance.Inventory.AddItemsToInventory(clothingList[i], 1);
            }
        }
    }

    /// <summary>
    /// The mash entries repeat items from the distilling bundle, so using both actions gives two of
    /// each shared mash.
    /// </summary>
    private void AddSewingStuff()
    {
        AddToInventory("StringSpool", 10);

        AddToInventory("BoarFur", 6);
        AddToInventory("BearFur", 2);
        AddToInventory("DeerFur", 2);
        AddToInventory("DeerWhiteFur", 1);
        AddToInventory("BoarWhiteFur", 1);

        AddToInventory("Wool", 10);

        AddToInventory("Mash_Raspberry", 1);
        AddToInventory("Mash_Blueberry", 1);
        AddToInventory("Mash_Potato", 1);
    }

    private void AddHeapStuff()
    {
        AddToInventory("GrassCut", 30);
        AddToInventory("HayCut", 30);
        AddToInventory("OatCut", 30);
        AddToInventory("StrawCut", 30);
        AddToInventory("WheatCut", 30);
    }

    private void AddStimpacksToInventory()
    {
        AddToInventory("Stimpack", 6);
    }

    /// <summary>
    /// Gives the distillery together with the fuel, mashes and bucket used with it, so one action
    /// covers the whole setup.
    /// </summary>
    private void AddDistilleryAndAlcoholHelperToEQ()
    {
        AddToInventory("Distillery", 1);
        AddToInventory("FirewoodLog", 20);

        AddToInventory("Mash_Raspberry", 1);
        AddToInventory("Mash_Blueberry", 1);
        AddToInventory("Mash_Apple", 1);
        AddToInventory("Mash_Mead", 1);
        AddToInventory("Mash_Oat", 1);
        AddToInventory("Mash_Potato", 1);

        AddToInventory("Bucket", 1);
    }

    /// <summary>
    /// Item names are case-sensitive lookups. The seed bag names here are spelled differently from
    /// those in AddSeeds, and a name that finds no data is skipped by AddToInventory without any
    /// notice.
    /// </summary>
    private void AddBeerBrewingToEQ()
    {
        AddToInventory("BeerJug", 2);

        AddToInventory("Wort_Wheat", 10);
        AddToInventory("Wort_Oat", 10);
        AddToInventory("SeedbagOat", 4);
        AddToInventory("SeedbagWheat", 4);

        AddToInventory("Hop", 2);
        AddToInventory("Yeast", 2);

        AddToInventory("Jar", 2);
        AddToInventory("Bottle", 10);
    }

    private void AddWineMakingToEQ()
    {
        AddToInventory("WineJar", 3);

        AddToInventory("Must_Red", 4);
        AddToInventory("Must_White", 4);
        AddToInventory("Must_Fruit", 4);
        AddToInventory("GrapesPurple", 4);
        AddToInventory("GrapesGreen", 4);

        AddToInventory("Strawberry", 1);
        AddToInventory("Raspberries", 1);
        AddToInventory("Blueberry", 1);

        AddToInventory("Sugar", 2);
        AddToInventory("Yeast", 2);

        AddToInventory("Jar", 3);
        AddToInventory("Bottle", 10);
    }

    private void AddBottles()
    {
        AddToInventory("Bottle", 20);
    }

    private void AddSeeds()
    {
        AddToInventory("SeedBagOat", 50);
        AddToInventory("SeedBagWheat", 50);
        AddToInventory("SeedBagRapeseed", 50);
    }

    private void AddPlanters()
    {
        AddToInventory("PlanterStrawberry", 10);
        AddToInventory("PlanterTomato", 10);
        AddToInventory("PlanterCucumber", 10);
        AddToInventory("PlanterRedBeet", 10);
        AddToInventory("PlanterBeet", 10);
        AddToInventory("PlanterBirch", 3);
        AddToInventory("PlanterGrapevineGreen", 3);
        AddToInventory("PlanterGrapevinePurple", 3);
        AddToInventory("PlanterHop", 3);
    }

    private void AddVeggies()
    {
        AddToInventory("Tomato", 10);
        AddToInventory("Cucumber", 10);
        AddToInventory("Onion", 10);
        AddToInventory("Carrot", 10);
        AddToInventory("Cabbage", 4);
        AddToInventory("Potato", 10);
        AddToInventory("RedBeet", 10);

        AddToInventory("Salt", 2);
        AddToInventory("Butter", 1);
        AddToInventory("Jar", 6);
    }

    /// <summary>
    /// Shared helper for the bundle methods. It resolves the item by its string name and adds
    /// iCount copies in a single call.
    /// </summary>
    private void AddToInventory(string sName, int iCount)
    {
        var data = SaveFileManager.Instance.GetItemDataByString(sName);
        // ItemData is a UnityEngine.Object, as LoadAll above requires, so this implicit bool test
        // is false for a missing or destroyed asset, and an unknown name simply adds nothing.
        if (data)
        {
            Player.Instance.Inventory.AddItemsToInventory(data, iCount);
        }
    }
}
