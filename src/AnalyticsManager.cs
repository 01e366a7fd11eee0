/*
 * Holds string constants naming analytics events and parameters, grouped by game area, plus one
 * helper that sends a custom event through Unity Analytics. PushCustomEvent uses the name-only
 * CustomEvent overload when no parameter dictionary is given and the overload with parameters
 * otherwise. It then writes the event name, the returned AnalyticsResult and every key/value pair
 * to the Unity console. The class keeps no state, so calls need no order.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;

public static class AnalyticsManager
{
    #region MainMenu
    //Currently made for quick testing of PushCustomEvent
    public const string TestMessage = "OBRARIATest";
    public const string TestMessageWithParameters = "TestWithParameters";
    #endregion
    #region Quests
    public const string ContractTake = "ContractTaken";
    public const string ContractResing = "ContractResign";
    public const string ContractReturn = "ContractReturn";
    #endregion
    #region Exceptions
    public const string ItemsManagerError = "ItemsManagerError";
    public const string VehiclesManagerError = "VehicleManagerError";
    #endregion
    #region MyFunSuggestions + Xmas
    public const string NewYear = "NewYear";
    public const string NewYear2 = "NewYear2";
    public const string Fight = "Fight";
    public const string PriceForContract = "PriceForContract";
    public const string YearNumber = "YearNumber";
    public const string NameOfNPC = "NameOfNPC";
    public const string AvarageIncome = "AvarageIncome";
    public const string AvarageSleep = "AvarageSleep";
    public const string AvarageAlcohol = "AvarageAlcohol";
    public const string AvarageLogsProcessed = "AvarageLogsProcessed";
    public const string AvarageRacePerYear = "AvarageRacePerYear";
    public const string OldAge = "OldAge";
    public const string Beta = "Beta";
    public const string HasWife = "HasWife";
    public const string NumberOfIdleFarms = "NumberOfIdleFarms";
    #endregion
    #region OptionsAnalytics
    public const string CustomMode = "CustomMode";
    public const string GraphicsQuality = "GraphicsQuality";
    #endregion

    #region Unity Analytics
    /// <summary>
    /// Sends nameOfEvent to Unity Analytics and logs the outcome. With a null optionalParams the
    /// event goes out without parameters, and the log holds only the name and the result.
    /// </summary>
    public static void PushCustomEvent(string nameOfEvent, Dictionary<string, object> optionalParams = null)
    {
        // The null check chooses the overload, so a null dictionary is never handed to
        // CustomEvent.
        AnalyticsResult result = optionalParams == null ? Analytics.CustomEvent(nameOfEvent) 
            : Analytics.CustomEvent(nameOfEvent, optionalParams);
        
        string debugString = string.Format("Name of event: {0}, analytics result: {1} ", nameOfEvent, result);
        if (optionalParams != null)
        {
            // Each pair goes on its own line. An empty dictionary leaves the log ending with the
            // "with info:" header and nothing after it.
            debugString += ("with info: \n");
            foreach (var item in optionalParams)
            {
                debugString += (string.Format("Key: {0}, Value: {1}\n", item.Key, item.Value));
            }
        }
        // The result is logged for every value and never returned, so the console is the only
        // place it shows.
        Debug.Log(debugString);
    }
    #endregion
}
