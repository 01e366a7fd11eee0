using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base for one debug menu tab: a display name and the actions it offers.
/// </summary>
public abstract class CheatCategory
    {
        /// <summary>
        /// Names of category in menu
        /// </summary>
        public abstract string GetNameOfCategory { get; } 

        /// <summary>
        /// Returns list of actions to do those cheats!
        /// </summary>
        public abstract List<(string, System.Action)> ReturnActions();
    }
