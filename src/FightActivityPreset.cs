/*
 * Preset asset for FightActivity holding a fighting model and an NPC animator controller. It also
 * holds audio: a glass-break clip, success and fail punch clip lists, and no-stamina clips.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Fight Preset", menuName = "Activity/FightActivityPreset")]
public class FightActivityPreset : ActivityPreset
{
    public override Type ActivityType => typeof(FightActivity);

    public GameObject KazekFightingModel;

    public AudioClip BreakGlass;
    public RuntimeAnimatorController NPCFightAnimatorController;

    public List<AudioClip> SuccessPunch;
    public List<AudioClip> FailPunch;

    public AudioClip[] NoStamina;
}
