/*
 * Checks the rules and error paths behind the Dordolec's behaviour, each on the shared level of
 * the base class. These cover reloading an old or damaged config and a missing asset folder,
 * registration fallbacks, material conversion, gaze timing, release grace, stalk speed clamping,
 * the single holder per player, grab and hurt releases, the fog and camera restore, voice
 * cooldowns and each RPC's dispatch. Tests that change global settings, files or prefabs put them
 * back in finally blocks or at the end, because later tests share the same plugin, config file and
 * loaded resources.
 */
using System.IO;
using System.Text.RegularExpressions;
using Dordolec.Example;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Dordolec.Tests;

/// <summary>The rules, branches and error paths that his behaviour rests on.</summary>
public class RuleTests : LevelTest
{
    public RuleTests(LoadedPlugin plugin) : base(plugin) { }

    [Fact]
    public void Load_UpdatesAnOldConfigOnce_KeepsDefaultsForMisreadNumbers_AndStopsWithoutTheBundle()
    {
        // The old version 1 config carries a Health too large for an int and a grab range written
        // with a comma. The asset folder is moved away so the bundle load fails, and the finally
        // block puts the folder and the Bundle back whatever happens.
        const string path = "BepInEx/config/dordolec.evileye.cfg";
        var (config, bundle) = (File.ReadAllText(path), DdPlugin.Bundle);
        File.WriteAllText(path, "[Combat]\nHealth = 99999999999\nGazeDamagePerSecond = 9\nGrabRange = 1,5\n[Movement]\nWalkSpeed = 2\n[Audio]\nVoiceVolume = 0.2\n[Internal]\nConfigVersion = 1\n");
        var folder = Path.Combine(Path.GetDirectoryName(typeof(DdPlugin).Assembly.Location), "dordolec");
        Directory.Move(folder, folder + ".away");
        try
        {
            Level.LoadPlugin();
        }
        finally
        {
            Directory.Move(folder + ".away", folder);
            DdPlugin.Bundle = bundle;
        }

        // After the reload, Health must stay at -1, the comma range must read as 1.5 and
        // VoiceVolume must keep 0.2. GazeDamagePerSecond and WalkSpeed must return to 5 and 0.75,
        // and the file must be rewritten at version 4.
        Assert.Equal(-1, DdPlugin.Health.Value);
        Assert.Equal(1.5f, DdPlugin.GrabRange.Value);
        Assert.Equal(0.2f, DdPlugin.VoiceVolume.Value);
        Assert.Equal(5, DdPlugin.GazeDamagePerSecond.Value);
        Assert.Equal(0.75f, DdPlugin.WalkSpeed.Value);
        Assert.Contains("ConfigVersion = 4", File.ReadAllText(path));
        Assert.Contains("Could not load asset bundle", Log);
        // Even though the plugin was loaded a second time, Awake must carry exactly one prefix.
        Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(EnemyDirector), "Awake")).Prefixes);
        // The saved config text and the voice volume are restored, since this test changed both.
        File.WriteAllText(path, config);
        DdPlugin.VoiceVolume.Value = 0.6f;
    }

    [Fact]
    public void Register_TakesHealthFromTheSettingTheHunterOr300_AndNeedsTheHunter()
    {
        // Unity does not run Awake for a component added to an inactive GameObject, so this
        // director exists without triggering its patched Awake.
        var holder = new GameObject("Directors");
        holder.SetActive(false);
        var director = holder.AddComponent<EnemyDirector>();
        var hunter = Resources.Load<GameObject>("Enemies/Enemy - Hunter").GetComponentInChildren<EnemyHealth>(true);
        var (template, setup) = (DdFactory.Template, DdFactory.Setup);
        void Register()
        {
            // Clearing the private attempted flag before every call lets TryRegister run again
            // within one test.
            AccessTools.Field(typeof(DdFactory), "attempted").SetValue(null, false);
            DdFactory.TryRegister(director);
        }

        try
        {
            // A Health setting of 250 is used as it stands. With -1, and the Hunter's health at 0,
            // the log must show 300. With the tier 2 list empty, the log must report Rugrat not
            // found and the standing vision dot must be 0.4.
            DdPlugin.Health.Value = 250;
            Register();
            Assert.Contains("(250 HP)", Log);
            DdPlugin.Health.Value = -1;
            hunter.health = 0;
            director.enemiesDifficulty2.Clear();
            Register();
            Assert.Contains("(300 HP)", Log);
            Assert.Contains("Rugrat not found", Log);
            Assert.Equal(0.4f, DdFactory.Template.GetComponentInChildren<EnemyVision>(true).VisionDotStanding);

            var built = DdFactory.Setup;
            // Neither the disabled run nor the run without the Hunter may register. Only the two
            // earlier runs log a tier 3 registration, and Setup stays the one built by the second
            // of them.
            DdPlugin.Enabled.Value = false;
            Register();
            DdPlugin.Enabled.Value = true;
            director.enemiesDifficulty3.RemoveAll(s => s.name == "Enemy - Hunter");
            Register();
            Assert.Contains("Base enemy 'Enemy - Hunter' not found", Log);
            Assert.Equal(2, Regex.Matches(Log, "registered as a tier 3").Count);
            Assert.Same(built, DdFactory.Setup);
        }
        finally
        {
            (DdFactory.Template, DdFactory.Setup) = (template, setup);
            // The Hunter prefab's health is shared by every later load, so it is set back to 200.
            hunter.health = 200;
            DdPlugin.Enabled.Value = true;
            DdPlugin.Health.Value = -1;
            Object.DestroyImmediate(holder);
        }
    }

    [Fact]
    public void ConvertMaterials_MapsGlossToSmoothness_FillsSolidTextures_AndKeepsTheOverlay()
    {
        // The converted body material must get a solid fill texture in each slot and Unity's
        // default normal texture. Its smoothness must be 0.5, emission black and albedo white,
        // with the red overlay colour kept and fresnel off.
        var m = DdFactory.Template.GetComponentInChildren<DdVisuals>(true).transform.Find("Dd/Body").GetComponent<SkinnedMeshRenderer>().sharedMaterial;
        Assert.Equal("Dd_FFFFFF", m.GetTexture("_AlbedoTexture").name);
        Assert.Equal("Dd_808080", m.GetTexture("_SmoothnessTexture").name);
        Assert.Equal(0.5f, m.GetFloat("_Smoothness"));
        Assert.Equal("Dd_000000", m.GetTexture("_MetallicTexture").name);
        Assert.Equal("Dd_000000", m.GetTexture("_EmissionTexture").name);
        Assert.Same(Texture2D.normalTexture, m.GetTexture("_NormalTexture"));
        Assert.Equal(Color.black, m.GetColor("_EmissionColor"));
        Assert.Equal(Color.white, m.GetColor("_AlbedoColor"));
        Assert.Equal(new Color(1f, 0.1f, 0.1f), m.GetColor("_ColorOverlay"));
        Assert.Equal(0f, m.GetFloat("_FresnelAmount"));
    }

    [Fact]
    public void Gaze_BurnsAtTheDelayThenEachWholeSecond_AndNotAgainOnAResumedHold()
    {
        // With a 0.5 s delay, no damage lands at 0.44 s and 5 points land by 0.54 s. Nothing more
        // comes at 1.44 s, and the next 5 points land by 1.54 s.
        DdPlugin.GazeDelay.Value = 0.5f;
        DdPlugin.GraceTime.Value = 0f;
        Steal(12f);
        level.Wait(0.44f);
        Assert.Equal(100, Player.playerHealth.health);
        level.Wait(0.1f);
        Assert.Equal(95, Player.playerHealth.health);
        level.Wait(0.9f);
        Assert.Equal(95, Player.playerHealth.health);
        level.Wait(0.1f);
        Assert.Equal(90, Player.playerHealth.health);

        // The player breaks free and then steps back in. GraceTime is 0, so he can hold again at
        // once, and 0.3 s into the resumed hold health must still be 90.
        level.Run("move 20 40");
        level.Wait(0.1f);
        Assert.Equal(DdAI.State.Investigate, AI.currentState);
        level.Run("move 20 12");
        WaitFor(DdAI.State.Hold);
        level.Wait(0.3f);
        Assert.Equal(90, Player.playerHealth.health);
    }

    [Fact]
    public void Release_GraceOnlyShortensGraceTime()
    {
        // stealCooldown is read by reflection right after he turns to Stoop. It lies just under
        // 1.5 with the defaults, and just under 1 once GraceTime is 1.
        var cooldown = AccessTools.Field(typeof(DdAI), "stealCooldown");
        float HideFromAHold(string stepIn)
        {
            level.Run(stepIn);
            WaitFor(DdAI.State.Hold);
            level.Wait(0.4f);
            level.Run("crouch");
            WaitFor(DdAI.State.Stoop);
            return (float)cooldown.GetValue(AI);
        }

        level.Wait(2.2f);
        Place(Enemy, 9f, 0f);
        Assert.InRange(HideFromAHold("move 6 0"), 1.45f, 1.5f);
        DdPlugin.GraceTime.Value = 1f;
        Assert.InRange(HideFromAHold("stand"), 0.95f, 1f);
    }

    [Fact]
    public void StalkSpeed_FollowsTheSlowedWalkWithinItsClamp()
    {
        // 3 × 0.7 × 1.2 = 2.52. With a slow of 0.2 the product 0.72 is raised to 0.8. With a bonus
        // of 3 the product 9 is cut to 4.5. A set StalkSpeed of 2 is returned as it stands.
        Assert.Equal(3f * 0.7f * 1.2f, DdAI.StalkSpeed, 4);
        try
        {
            DdPlugin.SlowMultiplier.Value = 0.2f;
            Assert.Equal(0.8f, DdAI.StalkSpeed);
            DdPlugin.SlowMultiplier.Value = 1f;
            DdPlugin.StalkSpeedBonus.Value = 3f;
            Assert.Equal(4.5f, DdAI.StalkSpeed);
            DdPlugin.StalkSpeed.Value = 2f;
            Assert.Equal(2f, DdAI.StalkSpeed);
        }
        finally
        {
            DdPlugin.SlowMultiplier.Value = 0.7f;
            DdPlugin.StalkSpeedBonus.Value = 1.2f;
        }
    }

    [Fact]
    public void OneHolder_ASecondDordolecLeavesAHeldPlayerAlone()
    {
        // The player at (21, 3) stands between the two of them, yet only one may hold.
        Rebuild(dordolecs: 2);
        level.Wait(2.2f);
        var (first, second) = (level.Director.enemiesSpawned[0].Enemy, level.Director.enemiesSpawned[1].Enemy);
        Place(first, 20f, 0f);
        Place(second, 22f, 0f);
        level.Run("move 21 3");
        level.Wait(1f);
        Assert.Equal(1, (first.GetComponent<DdAI>().heldPlayer ? 1 : 0) + (second.GetComponent<DdAI>().heldPlayer ? 1 : 0));
    }

    [Fact]
    public void Grab_StealsTheEyesOfTheGrabber()
    {
        level.Wait(2.2f);
        Place(Enemy, 20f, 0f);
        // At 4.5 units away the player is not held. The grab command must start the hold in the
        // same step, with no wait.
        level.Run("move 20 -4.5");
        level.Wait(0.5f);
        Assert.Null(AI.heldPlayer);
        level.Run("grab");
        Assert.Same(Player, AI.heldPlayer);
    }

    [Fact]
    public void StunAndHurt_BreakAHold()
    {
        // GraceTime is 0 so he can hold again right after the stun. The stun and the hit must each
        // release the player and send him back to Investigate.
        DdPlugin.GraceTime.Value = 0f;
        Steal(10f);
        level.Run("stun 1");
        level.Wait(0.1f);
        Assert.Null(AI.heldPlayer);
        Assert.Equal(DdAI.State.Investigate, AI.currentState);
        WaitFor(DdAI.State.Hold);
        level.Run("hit 10");
        Assert.Null(AI.heldPlayer);
        Assert.Equal(DdAI.State.Investigate, AI.currentState);
    }

    [Fact]
    public void View_KeepsWithinTheLevelsFogAndRestoresIt()
    {
        // The level's fog ends at 8. During the hold the fog must not reach beyond 8 and starts at
        // 1, and afterwards the level's start of 5 and end of 8 come back.
        Rebuild(levelFogEnd: 8f);
        Steal(10f);
        level.Wait(0.1f);
        Assert.Equal(8f, RenderSettings.fogEndDistance);
        Assert.Equal(1f, RenderSettings.fogStartDistance);
        level.Run("move 20 40");
        level.Wait(0.1f);
        Assert.Equal(5f, RenderSettings.fogStartDistance);
        Assert.Equal(8f, RenderSettings.fogEndDistance);
    }

    [Fact]
    public void View_EndsOnSpectatingACutsceneThePlayersDeathAndHis()
    {
        level.Wait(2.2f);
        var visuals = AI.visuals;
        foreach (var end in new[] { "spectate", "cutscene", "dead", "hit 500" })
        {
            DdHijack.Begin(visuals);
            level.Wait(0.1f);
            Assert.True(DdHijack.IsActiveFor(visuals));
            if (end == "dead") Player.deadSet = true;
            else level.Run(end);
            level.Wait(0.1f);
            Assert.False(DdHijack.Active, end);
            Assert.Equal("Camera Parent", Camera.parent.gameObject.name);
            if (end == "spectate") level.Run("spectate");
            Player.deadSet = false;
        }
    }

    [Fact]
    public void Voice_SaysAtMostOneUnforcedLinePerCooldown()
    {
        level.Wait(2.2f);
        Place(Enemy, 20f, 0f);
        // Two hits and a stun in quick succession must give one hurt line and one stun line. After
        // 3 s a further hit may speak again.
        level.Run("hit 1");
        level.Run("hit 1");
        level.Run("stun 0.1");
        level.Wait(0.1f);
        Assert.Single(Regex.Matches(Log, "says dd_vo_hurt"));
        Assert.Single(Regex.Matches(Log, "says dd_vo_stun"));
        level.Wait(3f);
        level.Run("hit 1");
        Assert.Equal(2, Regex.Matches(Log, "says dd_vo_hurt").Count);
    }

    [Fact]
    public void Rpcs_EachNameReachesItsMethodWithItsArguments()
    {
        // In multiplayer mode, each RPC's effect is checked right after the call with no wait.
        // Voice index 1 must produce the line ending in _2, and sound index 0 must play dd_hit.
        level.Run("multiplayer");
        level.Wait(2.2f);
        Place(Enemy, 20f, 0f);
        var view = AI.photonView;
        var id = Player.photonView.ViewID;
        view.RPC("UpdateStateRPC", RpcTarget.All, (int)DdAI.State.Roam);
        Assert.Equal(DdAI.State.Roam, AI.currentState);
        view.RPC("UpdateTargetRPC", RpcTarget.All, id);
        Assert.Same(Player, AI.playerTarget);
        view.RPC("GazeRPC", RpcTarget.All, true, 1.5f, 2f);
        Assert.True(AI.GazeSeeing);
        view.RPC("VoiceRPC", RpcTarget.All, (int)Voice.Hurt, 1);
        Assert.Contains("says dd_vo_hurt_2", Log);
        view.RPC("SfxRPC", RpcTarget.All, 0, Player.transform.position);
        Assert.Contains("dd_hit", LoadedPlugin.Sounds);
        // HoldRPC with the player's view id must start the hold and the hijack. With -1 it must
        // end the hijack.
        view.RPC("HoldRPC", RpcTarget.All, id);
        Assert.Same(Player, AI.heldPlayer);
        Assert.True(DdHijack.IsActiveFor(AI.visuals));
        view.RPC("HoldRPC", RpcTarget.All, -1);
        Assert.False(DdHijack.Active);
    }
}
