using System;
using System.Collections.Generic;
using System.IO;
using Dordolec.Example;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace Dordolec.Tests;

[CollectionDefinition("plug-in")]
public class PluginCollection : ICollectionFixture<LoadedPlugin> { }

/// <summary>The plug-in loads once per process, as the start loads it, from a fresh config file.</summary>
public class LoadedPlugin
{
    public static readonly StringWriter Output = new();
    public static readonly List<string> Sounds = new();

    public LoadedPlugin()
    {
        if (Directory.Exists("BepInEx")) Directory.Delete("BepInEx", true);
        Console.SetOut(Output);
        Level.LoadPlugin();
        // Which of the game's Sounds play, by clip.
        new Harmony("tests").Patch(AccessTools.Method(typeof(Sound), nameof(Sound.Play)),
            postfix: new HarmonyMethod(typeof(LoadedPlugin), nameof(Played)));
    }

    private static void Played(AudioSource __result) => Sounds.Add(__result.gameObject.name.Substring("Sound ".Length));
}

/// <summary>Each test gets a fresh level, as the start builds it, with one Dordolec.</summary>
[Collection("plug-in")]
public abstract class LevelTest : IDisposable
{
    protected Level level;

    protected LevelTest(LoadedPlugin plugin) => Rebuild();

    protected void Rebuild(int dordolecs = 1, float levelFogEnd = 40f)
    {
        level?.Destroy();
        DdPlugin.DebugLogging.Value = true;
        DdPlugin.DebugOnlyDordolec.Value = true;
        DdPlugin.DebugDordolecCount.Value = dordolecs;
        DdPlugin.GazeDamagePerSecond.Value = 5;
        DdPlugin.GazeDelay.Value = 2f;
        DdPlugin.GraceTime.Value = 4f;
        DdPlugin.StalkSpeed.Value = -1f;
        LoadedPlugin.Output.GetStringBuilder().Clear();
        LoadedPlugin.Sounds.Clear();
        level = Level.Build(levelFogEnd);
    }

    public void Dispose() => level.Destroy();

    protected static string Log => LoadedPlugin.Output.ToString();
    protected Enemy Enemy => level.Director.enemiesSpawned[0].Enemy;
    protected DdAI AI => Enemy.GetComponent<DdAI>();
    protected PlayerAvatar Player => level.Player;
    protected Transform Camera => level.Game.MainCamera.transform;

    /// <summary>Puts him, calm and facing +z, at (x, z).</summary>
    protected static void Place(Enemy enemy, float x, float z)
    {
        enemy.NavMeshAgent.Warp(new Vector3(x, 0f, z));
        enemy.transform.rotation = Quaternion.identity;
        enemy.Rigidbody.rb.position = new Vector3(x, DdFactory.PivotHeight, z);
    }

    /// <summary>Once he is idle, the player steps `ahead` metres in front of him, and he steals her eyes.</summary>
    protected void Steal(float ahead = 3f)
    {
        level.Wait(2.2f);
        Place(Enemy, 20f, 0f);
        level.Run($"move 20 {ahead}");
        WaitFor(DdAI.State.Hold);
    }

    /// <summary>Frame by frame, for at most 2 s, until he is in that state.</summary>
    protected void WaitFor(DdAI.State state)
    {
        for (int i = 0; i < 100 && AI.currentState != state; i++) level.Wait(Level.FrameTime);
        Assert.Equal(state, AI.currentState);
    }
}
