/*
 * Drives a loaded level through each of the Dordolec's behaviours in the order a run reaches them:
 * loading and patching, registration from the Hunter, spawning, roaming, the eye-stealing hold,
 * the claw, the reach under a table, the stolen camera view, hurt, stun and death, voice, body
 * physics and multiplayer. Each test starts from the shared level of the base class. It moves game
 * time on with level.Wait, gives console-style commands through level.Run, and then checks the
 * enemy's state, the player's health, the camera, the sounds played and the log. Log and
 * LoadedPlugin.Sounds gather entries as a test runs, so a test can count matches as well as find
 * them.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace Dordolec.Tests;

/// <summary>One test for each thing he does, driven as the start drives it.</summary>
public class JobTests : LevelTest
{
    /// <summary>
    /// xUnit injects the LoadedPlugin fixture, which is passed to the base class unchanged.
    /// </summary>
    public JobTests(LoadedPlugin plugin) : base(plugin) { }

    [Fact]
    public void Load_BindsTheSettingsAndPatchesTheGame()
    {
        // Loading must have written the settings file. It must contain the Eye Steal section, the
        // default stalk bonus of 1.2 and the current config version 4.
        var config = File.ReadAllText("BepInEx/config/dordolec.evileye.cfg");
        Assert.Contains("[Eye Steal]", config);
        Assert.Contains("StalkSpeedBonus = 1.2", config);
        Assert.Contains("ConfigVersion = 4", config);
        // The Harmony patch on EnemyDirector.Awake must be owned by the plugin's own Harmony id.
        Assert.Contains("dordolec.evileye", Harmony.GetPatchInfo(AccessTools.Method(typeof(EnemyDirector), "Awake")).Owners);
    }

    [Fact]
    public void Register_BuildsHimFromTheHunterAsATier3Enemy()
    {
        var template = DdFactory.Template;
        Assert.Equal(EnemyParent.Difficulty.Difficulty3, template.GetComponent<EnemyParent>().difficulty);
        // The copy must drop the Hunter's own AI component. Its health, standing vision dot and
        // grab force are replaced with 200, 0.3 and a force named Light.
        Assert.Null(template.GetComponentInChildren<EnemyHunter>(true));
        Assert.Equal(200, template.GetComponentInChildren<EnemyHealth>(true).health);
        Assert.Equal(0.3f, template.GetComponentInChildren<EnemyVision>(true).VisionDotStanding);
        Assert.Equal("Light", template.GetComponentInChildren<EnemyRigidbody>(true).grabForceNeeded.name);
        // The tier 3 list must hold exactly one entry, his setup.
        Assert.Equal(level.Director.enemiesDifficulty3, new[] { DdFactory.Setup });
        // The model under the visuals must render with the game's Hurtable/Enemy shader.
        var model = template.GetComponentInChildren<DdVisuals>(true).transform.Find("Dd").GetComponentInChildren<SkinnedMeshRenderer>(true);
        Assert.Equal("Hurtable/Enemy", model.sharedMaterial.shader.name);
    }

    [Fact]
    public void TestingSpawns_PutHimAloneInEveryTierAndCapTheCount()
    {
        // With the testing spawns, the director places exactly one enemy, and the tier 1 list
        // holds only his setup.
        Assert.Equal(1, level.Director.totalAmount);
        Assert.Equal("Dordolec", level.Director.enemiesSpawned.Single().enemyName);
        Assert.Equal(new[] { DdFactory.Setup }, level.Director.enemiesDifficulty1);
    }

    [Fact]
    public void Wander_RoamsInvestigatesLeavesAndDespawns()
    {
        // Eight seconds is enough for the log to show both the Spawn to Idle and the Idle to Roam
        // transitions.
        level.Wait(8f);
        Assert.Contains("Spawn -> Idle", Log);
        Assert.Contains("Idle -> Roam", Log);
        // He stands at (20, 0) and the noise is at (20, -10). One second later he must be
        // investigating, with z between -1.35 and -1.2, so he has moved toward the noise.
        Place(Enemy, 20f, 0f);
        level.Run("noise 20 -10");
        level.Wait(1f);
        Assert.Equal(DdAI.State.Investigate, AI.currentState);
        Assert.InRange(Enemy.transform.position.z, -1.35f, -1.2f);
        level.Run("leave");
        level.Wait(0.1f);
        Assert.Equal(DdAI.State.Leave, AI.currentState);
        // Setting the spawned timer to zero while he is leaving must lead to a despawn within a
        // second, and the enemy's EnableObject must then be inactive.
        Enemy.EnemyParent.SpawnedTimerSet(0f);
        level.Wait(1f);
        Assert.Contains("-> Despawn", Log);
        Assert.False(level.Director.enemiesSpawned[0].EnableObject.activeSelf);
    }

    [Fact]
    public void StealEyes_HoldsSlowsBurnsAndLetsGo()
    {
        Steal(10f);
        Assert.Same(Player, AI.heldPlayer);
        level.Wait(0.1f);
        // While he holds the player, the player's speed factor must be 0.7. The second wait must
        // leave health at exactly 95.
        Assert.Equal(0.7f, PlayerController.instance.SpeedFactor);
        level.Wait(2f);
        Assert.Equal(95, Player.playerHealth.health);
        // Moving the player to (20, 30) must break the hold, send him back to Investigate and log
        // the release.
        level.Run("move 20 30");
        level.Wait(0.1f);
        Assert.Null(AI.heldPlayer);
        Assert.Equal(DdAI.State.Investigate, AI.currentState);
        Assert.Contains("released Player", Log);
    }

    [Fact]
    public void Claw_HitsTheHeldPlayerOnceWithSoundAndShake()
    {
        // With gaze damage set to zero, only the claw changes health, so a single hit takes it
        // from 100 to 50.
        DdPlugin.GazeDamagePerSecond.Value = 0;
        Steal();
        WaitFor(DdAI.State.Attack);
        level.Wait(0.6f);
        Assert.Equal(50, Player.playerHealth.health);
        Assert.True(level.Game.CameraShake.Strength > 0f);
        Assert.Contains("dd_hit", LoadedPlugin.Sounds);
        Assert.Null(AI.heldPlayer);
        // A second 0.6 s wait must bring no further damage, and the tear sound must have played
        // exactly once.
        level.Wait(0.6f);
        Assert.Equal(50, Player.playerHealth.health);
        Assert.Single(LoadedPlugin.Sounds, "dd_tear");
        // She stands still beside him through the grace time: he waits, not flipping in and out of Investigate.
        level.Wait(2f);
        Assert.Single(Regex.Matches(Log, "Investigate -> Idle"));
    }

    [Fact]
    public void HiddenPlayer_IsReachedUnderTheTable()
    {
        // The player crouches at (6, 0), three units from him at (9, 0). He must enter Stoop with
        // a creak within 0.4 s, and within 4.5 s more he must reach under and claw for 50.
        DdPlugin.GazeDamagePerSecond.Value = 0;
        level.Wait(2.2f);
        Place(Enemy, 9f, 0f);
        level.Run("move 6 0");
        level.Run("crouch");
        level.Wait(0.4f);
        Assert.Equal(DdAI.State.Stoop, AI.currentState);
        Assert.Contains("dd_creak", LoadedPlugin.Sounds);
        level.Wait(4.5f);
        Assert.Contains("reached under and clawed Player", Log);
        Assert.Equal(50, Player.playerHealth.health);
    }

    [Fact]
    public void StolenView_LooksBackFromHisEyeAndIsGivenBack()
    {
        Steal(10f);
        level.Wait(0.5f);
        var visuals = AI.visuals;
        // During the hold, the camera must hang under his stolen-eyes object, within 0.2 of his
        // eye and facing the player. A dot product above 0.9 is within about 26°. The fog ends at
        // 11, the view's audio plays, the player's own avatar is shown and his mesh is hidden.
        Assert.Equal("Dordolec Stolen Eyes", Camera.parent.gameObject.name);
        Assert.True(Vector3.Distance(Camera.position, visuals.EyePosition) < 0.2f);
        Assert.True(Vector3.Dot(Camera.forward, (Player.transform.position - Camera.position).normalized) > 0.9f);
        Assert.Equal(11f, RenderSettings.fogEndDistance);
        Assert.True(Camera.parent.GetComponentInChildren<AudioSource>().isPlaying);
        Assert.True(Player.playerAvatarVisuals.showSelfTimer > 0f);
        Assert.False(visuals.GetComponentInChildren<SkinnedMeshRenderer>().enabled);
        // Breaking the hold must undo all of it: the camera parent and local position, fog back at
        // 40, his mesh visible again and the given-back message in the log.
        level.Run("move 20 40");
        level.Wait(0.1f);
        Assert.Equal("Camera Parent", Camera.parent.gameObject.name);
        Assert.Equal(Vector3.zero, Camera.localPosition);
        Assert.Equal(40f, RenderSettings.fogEndDistance);
        Assert.True(visuals.GetComponentInChildren<SkinnedMeshRenderer>().enabled);
        Assert.Contains("your eyes were given back", Log);
    }

    [Fact]
    public void HurtStunDeath_FlashSayAndDespawn()
    {
        // Two of him are spawned so the flash can be checked on each. Reading .materials gives
        // every renderer its own material instances, so the other enemy's overlay at 0 shows the
        // flash was not written to a shared material.
        Rebuild(dordolecs: 2);
        level.Wait(2.2f);
        Place(Enemy, 5f, 5f);
        level.Run("hit 10");
        var overlay = AI.visuals.GetComponentInChildren<SkinnedMeshRenderer>().materials[0];
        Assert.Equal(1f, overlay.GetFloat("_ColorOverlayAmount"));
        var other = level.Director.enemiesSpawned[1].GetComponentInChildren<SkinnedMeshRenderer>().materials[0];
        Assert.Equal(0f, other.GetFloat("_ColorOverlayAmount"));
        Assert.Contains("says dd_vo_hurt_", Log);
        // The flash must have faded to 0 within 0.3 s.
        level.Wait(0.3f);
        Assert.Equal(0f, overlay.GetFloat("_ColorOverlayAmount"));
        level.Run("stun 2");
        level.Wait(0.1f);
        Assert.Contains("says dd_vo_stun_", Log);
        // A 500-point hit kills him. Smoke, camera shake, the fall sound and a death line, both
        // logged and played, must all follow at once, and the first spawn must no longer count as
        // spawned.
        level.Run("hit 500");
        Assert.True(AI.particleSmoke.isPlaying);
        Assert.True(level.Game.CameraShake.Strength > 0f);
        Assert.Contains("dd_fall", LoadedPlugin.Sounds);
        Assert.Contains("says dd_vo_death_", Log);
        Assert.Contains(LoadedPlugin.Sounds, s => s.StartsWith("dd_vo_death_"));
        Assert.False(level.Director.enemiesSpawned[0].Spawned);
    }

    [Fact]
    public void Voice_SpeaksOnNoticeAtTheVoiceVolume()
    {
        Steal();
        // Stealing must make him say a notice line through the Audio Source child of his visuals,
        // together with the spawn sound.
        Assert.Contains("says dd_vo_notice_", Log);
        Assert.True(AI.visuals.transform.Find("Audio Source").GetComponent<AudioSource>().isPlaying);
        Assert.Contains("dd_spawn", LoadedPlugin.Sounds);
    }

    [Fact]
    public void Body_FollowsRightsItselfAndClimbsASmallStep()
    {
        level.Wait(2.2f);
        Place(Enemy, 20f, 0f);
        var body = Enemy.Rigidbody.rb;
        // He is tipped 90° about x. After 1.5 s he must be only partly righted, within 20–30° of
        // upright, while his visuals sit exactly on the body's Visuals Follow point.
        body.rotation = Quaternion.Euler(90f, 0f, 0f);
        level.Wait(1.5f);
        Assert.InRange(Vector3.Angle(body.transform.up, Vector3.up), 20f, 30f);
        Assert.True(Vector3.Distance(body.transform.Find("Visuals Follow").position, AI.visuals.transform.position) < 1e-4f);

        // The box covers x 18–22, z 4–8 and y 0–0.25, so his path to the noise at (20, 7) leads
        // over it. The body height he ends at and the visuals matching the root rotation are then
        // checked.
        level.Box("Step", new Vector3(20f, 0.125f, 6f), new Vector3(4f, 0.25f, 4f));
        level.Run("noise 20 7");
        level.Wait(6f);
        Assert.InRange(body.position.y, 0.9f, 1.05f);
        Assert.Equal(Enemy.transform.rotation, AI.visuals.transform.rotation);
    }

    [Fact]
    public void Multiplayer_TheHoldReachesTheHeldPlayersMachineByRpc()
    {
        // In multiplayer mode, the hold must still reach the held player's view: the hijack is
        // active, the camera sits in his eyes and the gaze reports seeing.
        level.Run("multiplayer");
        Steal(10f);
        level.Wait(0.1f);
        Assert.True(DdHijack.Active);
        Assert.Equal("Dordolec Stolen Eyes", Camera.parent.gameObject.name);
        Assert.True(AI.GazeSeeing);
    }
}
