/*
 * Player and debug toggles. Most actions flip a flag on a singleton or a player component by
 * reading its current value and writing back the opposite, so running an action twice restores the
 * earlier state. The exceptions are the immortality action, the renderer action and the recipe
 * unlock, which only move in one direction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FLProject;

public class PlayerCheats : CheatCategory
{
    public override string GetNameOfCategory => "Player";

    public override List<(string, Action)> ReturnActions()
    {
        return new List<(string, Action)>()
        {
            (nameof(MakePlayerImmortal), MakePlayerImmortal),
            (nameof(DisEnaTimeController), DisEnaTimeController),
            (nameof(DisableAllRenderers), DisableAllRenderers),
            (nameof(DisEnaWMRefreshing), DisEnaWMRefreshing),
            (nameof(ToggleDebugFootstepsDebug), ToggleDebugFootstepsDebug),
            (nameof(ToggleDebugNPCDelayedBuffer), ToggleDebugNPCDelayedBuffer),
            (nameof(UnlockAllRecipes), UnlockAllRecipes),
        };
    }

    private void ToggleDebugNPCDelayedBuffer()
    {
        // The read-then-negate pattern here is shared with the footsteps and world-map toggles.
        NPCDelayedBuffer.Instance.SetDebugMode = !NPCDelayedBuffer.Instance.GetDebugMode;
    }

    private void ToggleDebugFootstepsDebug()
    {
        var d = Player.Instance.GetComponent<Footsteps>();
        d.SetDebugMode = !d.GetDebugMode;
    }

    /// <summary>
    /// Fills the physiology values to their maximum, switches its mode to tutorial and heals 100,
    /// in that order.
    /// </summary>
    private void MakePlayerImmortal()
    {
        Physiology p = Player.Instance.GetComponent<Physiology>();
        p.SetMax();
        p.ChangeMode(PhysiologyMode.tutorial);
        Player.Instance.GetComponent<PlayerHealth>().Heal(100);
    }

    private void DisEnaTimeController()
    {
        var t = TimeController.Instance;
        // Deactivating the whole TimeController GameObject stops all of its components from
        // receiving Unity updates until the action is run again.
        t.gameObject.SetActive(!t.gameObject.activeSelf);
    }

    private void DisableAllRenderers()
    {
        // FindObjectsOfType returns only components on active objects. Renderers on inactive
        // objects are left alone, and this category has no action that re-enables them.
        var objects = GameObject.FindObjectsOfType<Renderer>();
        for (int i = 0; i < objects.Length; i++)
        {
            objects[i].enabled = false;
        }
    }

    private void DisEnaWMRefreshing()
    {
        var t = TimeController.Instance;
        t.SetSkipWM = !t.GetSkipWM;
    }

    private void UnlockAllRecipes()
    {
        Kitchen.Instance.Cheat_UnlockAllRecipes();
    }
}
