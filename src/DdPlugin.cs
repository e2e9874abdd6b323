using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace Dordolec;

[BepInDependency("REPOLib")]
[BepInPlugin(Guid, Name, Version)]
public class DdPlugin : BaseUnityPlugin
{
    public const string Guid = "dordolec.evileye";
    public const string Name = "Dordolec";
    public const string Version = "1.0.2";

    internal static BepInEx.Logging.ManualLogSource Log;
    internal static AssetBundle Bundle;

    internal static ConfigEntry<bool> Enabled;
    internal static ConfigEntry<int> Health;
    internal static ConfigEntry<int> GazeDamagePerSecond;
    internal static ConfigEntry<float> GazeDelay;
    internal static ConfigEntry<int> GrabDamage;
    internal static ConfigEntry<float> GrabRange;
    internal static ConfigEntry<float> StealRange;
    internal static ConfigEntry<float> SlowMultiplier;
    internal static ConfigEntry<float> StalkSpeed;
    internal static ConfigEntry<float> StalkSpeedBonus;
    internal static ConfigEntry<float> GraceTime;
    internal static ConfigEntry<float> WalkSpeed;
    internal static ConfigEntry<float> FogDistance;
    internal static ConfigEntry<float> CloseSenseRange;
    internal static ConfigEntry<float> VoiceVolume;
    internal static ConfigEntry<bool> DebugLogging;
    internal static ConfigEntry<bool> DebugOnlyDordolec;
    internal static ConfigEntry<int> DebugDordolecCount;

    private void Awake()
    {
        Log = Logger;

        Enabled = Config.Bind("General", "Enabled", true,
            "Add Dordolec to the tier 3 enemy pool.");
        Health = Config.Bind("Combat", "Health", -1,
            new ConfigDescription(
                "Dordolec's health. -1 = the same as the game's Hunter.",
                new AcceptableValueRange<int>(-1, 5000)));
        GazeDamagePerSecond = Config.Bind("Combat", "GazeDamagePerSecond", 5,
            new ConfigDescription(
                "Damage per second while he holds your eyes.",
                new AcceptableValueRange<int>(0, 50)));
        GazeDelay = Config.Bind("Combat", "GazeDelay", 2f,
            new ConfigDescription(
                "Seconds his eye must see you, after he steals your eyes, before his gaze starts to burn. The ticks then come every second.",
                new AcceptableValueRange<float>(0f, 10f)));
        GrabDamage = Config.Bind("Combat", "GrabDamage", 50,
            new ConfigDescription(
                "Damage when he reaches the player whose eyes he holds.",
                new AcceptableValueRange<int>(0, 200)));
        GrabRange = Config.Bind("Combat", "GrabRange", 1.5f,
            "Distance (m) at which he claws the held player.");
        StealRange = Config.Bind("Eye Steal", "StealRange", 15f,
            "How far away (m) his gaze can steal a player's eyes.");
        SlowMultiplier = Config.Bind("Eye Steal", "SlowMultiplier", 0.7f,
            new ConfigDescription(
                "Your speed while he holds your eyes (1 = no slow).",
                new AcceptableValueRange<float>(0.2f, 1f)));
        StalkSpeed = Config.Bind("Eye Steal", "StalkSpeed", -1f,
            "His speed while he holds someone's eyes. -1 = automatic: the held player's walking speed while slowed, times StalkSpeedBonus.");
        StalkSpeedBonus = Config.Bind("Eye Steal", "StalkSpeedBonus", 1.2f,
            "With automatic StalkSpeed: how much faster than your slowed walk he is (1 = exactly as fast; walking away then never gains or loses ground).");
        GraceTime = Config.Bind("Eye Steal", "GraceTime", 4f,
            "Seconds after he lets go before he can steal eyes again.");
        FogDistance = Config.Bind("Eye Steal", "FogDistance", 11f,
            "How far you can see through his eyes before the fog swallows everything (m).");
        CloseSenseRange = Config.Bind("Eye Steal", "CloseSenseRange", 4f,
            "Within this distance (m) he also finds players hidden under tables and low cover, looking from low down in any direction.");
        WalkSpeed = Config.Bind("Movement", "WalkSpeed", 0.75f,
            "Roaming speed. When he hunts where he last saw someone he moves 1.7x this.");
        VoiceVolume = Config.Bind("Audio", "VoiceVolume", 0.6f,
            new ConfigDescription(
                "Volume of his voice.",
                new AcceptableValueRange<float>(0f, 1f)));
        DebugLogging = Config.Bind("Debug", "DebugLogging", false,
            "Log state changes.");
        DebugOnlyDordolec = Config.Bind("Debug", "OnlyDordolecSpawns", false,
            "TESTING ONLY: replace every enemy in every tier with Dordolec.");
        DebugDordolecCount = Config.Bind("Debug", "OnlyDordolecCount", 0,
            "TESTING ONLY, with OnlyDordolecSpawns: how many Dordolecs spawn per level. 0 = the game's normal enemy amount.");

        var version = Config.Bind("Internal", "ConfigVersion", 0,
            "Used to apply updated defaults once. Do not edit.");
        if (version.Value < 1)
        {
            VoiceVolume.Value = (float)VoiceVolume.DefaultValue;
            version.Value = 1;
            Config.Save();
        }
        if (version.Value < 2)
        {
            GazeDamagePerSecond.Value = (int)GazeDamagePerSecond.DefaultValue;
            version.Value = 2;
            Config.Save();
        }
        if (version.Value < 3)
        {
            WalkSpeed.Value = (float)WalkSpeed.DefaultValue;
            version.Value = 3;
            Config.Save();
        }
        if (version.Value < 4)
        {
            WalkSpeed.Value = (float)WalkSpeed.DefaultValue;
            version.Value = 4;
            Config.Save();
        }

        var bundlePath = System.IO.Path.Combine(
            System.IO.Path.GetDirectoryName(Info.Location), "dordolec");
        Bundle = AssetBundle.LoadFromFile(bundlePath);
        if (!Bundle)
        {
            Log.LogError("Could not load asset bundle at " + bundlePath +
                         " - Dordolec will not spawn.");
            return;
        }

        new Harmony(Guid).PatchAll(typeof(DdPlugin).Assembly);
        Log.LogInfo(Name + " " + Version + " loaded. Syri i keq të sheh.");
    }

    internal static void Debug(string msg)
    {
        if (DebugLogging.Value)
        {
            Log.LogInfo(msg);
        }
    }
}

[HarmonyPatch(typeof(EnemyDirector), "Awake")]
internal static class EnemyDirectorAwakePatch
{
    [HarmonyPrefix]
    private static void Prefix(EnemyDirector __instance)
    {
        DdFactory.TryRegister(__instance);
    }
}

[HarmonyPatch(typeof(EnemyDirector), "Start")]
internal static class EnemyDirectorStartPatch
{
    [HarmonyPostfix]
    [HarmonyPriority(Priority.Last)]
    private static void Postfix(EnemyDirector __instance)
    {
        if (!DdPlugin.DebugOnlyDordolec.Value || !DdFactory.Setup)
        {
            return;
        }

        __instance.enemiesDifficulty1 = [DdFactory.Setup];
        __instance.enemiesDifficulty2 = [DdFactory.Setup];
        __instance.enemiesDifficulty3 = [DdFactory.Setup];
        DdPlugin.Log.LogWarning("OnlyDordolecSpawns is ON: every enemy will be Dordolec.");
    }
}

[HarmonyPatch(typeof(EnemyDirector), "AmountSetup")]
internal static class EnemyDirectorAmountPatch
{
    [HarmonyPostfix]
    [HarmonyPriority(Priority.Last)]
    private static void Postfix(EnemyDirector __instance)
    {
        var wanted = DdPlugin.DebugDordolecCount.Value;
        if (!DdPlugin.DebugOnlyDordolec.Value || !DdFactory.Setup || wanted <= 0 ||
            __instance.totalAmount <= wanted)
        {
            return;
        }

        __instance.totalAmount = wanted;
        DdPlugin.Log.LogWarning(
            $"OnlyDordolecCount: spawning {wanted} Dordolec(s) this level.");
    }
}

[HarmonyPatch(typeof(SpectateCamera), "Awake")]
internal static class SpectateCameraAwakePatch
{
    [HarmonyPrefix]
    private static void Prefix()
    {
        DdHijack.ForceEnd();
    }
}

[HarmonyPatch(typeof(CutsceneController), "Start")]
internal static class CutsceneStartPatch
{
    [HarmonyPrefix]
    private static void Prefix()
    {
        DdHijack.ForceEnd();
    }
}
