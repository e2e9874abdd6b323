// The start: the host's part around Dordolec. It creates the plug-in as the loader does, builds a
// small level with the game's stand-ins, lets an EnemyDirector with the game's content wake and
// pick, spawns the pick, then plays the player's commands from standard input, one a line, at 50
// frames a second.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Dordolec.Example;

public static class Program
{
    /// <summary>
    /// Order matters: the plug-in is created before Build, so it is already awake when Build makes
    /// the Enemy Director and runs that director's first frame.
    /// </summary>
    public static void Main()
    {
        Level.LoadPlugin();
        var level = Level.Build();
        string line;
        // ReadLine gives null only at the end of input, which ends the program. No frames pass
        // between commands, so time moves only through wait; a stun or a move takes effect in the
        // frames of the next wait.
        while ((line = Console.ReadLine()) != null)
        {
            level.Run(line);
        }
    }
}

/// <summary>
/// The floor, a table to hide under (top 0.7 to 0.8 m high, 2 × 2 m, at x 5..7), level points 30 m
/// and more from the player, the game director with its camera, the local player at the origin,
/// and the enemy director with what it spawned.
/// </summary>
public class Level
{
    /// <summary>
    /// Every frame the host runs is this long. Wait divides seconds by it, so one second is 50
    /// frames.
    /// </summary>
    public const float FrameTime = 0.02f;

    /// <summary>
    /// Everything Destroy removes: the level's own objects and each spawned enemy. The plug-in's
    /// manager object is never added, so the plug-in outlives a level.
    /// </summary>
    public readonly List<GameObject> Roots = new();
    public PlayerAvatar Player;
    public EnemyDirector Director;
    public GameDirector Game;

    /// <summary>As the loader does: the plug-in is added to its manager object, and wakes.</summary>
    public static DdPlugin LoadPlugin()
    {
        var manager = new GameObject("BepInEx_Manager");
        Object.DontDestroyOnLoad(manager);
        return manager.AddComponent<DdPlugin>();
    }

    public static Level Build(float levelFogEnd = 40f)
    {
        // Linear fog from 5 m out to levelFogEnd. With the default 40 m, three of the six level
        // points lie beyond the fog's end: (40, 16), (-32, 30) and (-20, -40), about 43 to 45 m
        // from the player.
        RenderSettings.fog = true;
        RenderSettings.fogMode = FogMode.Linear;
        RenderSettings.fogStartDistance = 5f;
        RenderSettings.fogEndDistance = levelFogEnd;

        var level = new Level();
        // The floor's top is at y 0 (centre -0.5, 1 m thick), the height at which the player and
        // the level points stand.
        level.Box("Floor", new Vector3(0f, -0.5f, 0f), new Vector3(120f, 1f, 120f));
        level.Box("Table", new Vector3(6f, 0.75f, 0f), new Vector3(2f, 0.1f, 2f));

        var generator = level.Root("Level Generator").AddComponent<LevelGenerator>();
        foreach (var (x, z) in new[] { (30f, 5f), (34f, -10f), (40f, 16f), (26f, 28f), (-32f, 30f), (-20f, -40f) })
        {
            var point = level.Root("Level Point").AddComponent<LevelPoint>();
            point.transform.position = new Vector3(x, 0f, z);
            generator.LevelPathPoints.Add(point);
        }
        generator.Generated = true;

        var player = level.Root("Player");
        // The player stays inactive while its components are added, so none wakes until all are
        // there. PlayerAvatar's Awake looks up the others, and PlayerVisionTarget's Awake already
        // reads PlayerAvatar, which is only added after it.
        player.SetActive(false);
        player.tag = "Player";
        player.AddComponent<Photon.Pun.PhotonView>();
        player.AddComponent<PlayerHealth>();
        player.AddComponent<PlayerVisionTarget>();
        player.AddComponent<PlayerAvatarVisuals>();
        player.AddComponent<PlayerLocalCamera>();
        player.AddComponent<PlayerController>();
        // Added last. With isLocal set it becomes PlayerAvatar.instance on activation, and its
        // OnEnable puts it in the list that SemiFunc.PlayerGetList returns.
        level.Player = player.AddComponent<PlayerAvatar>();
        player.SetActive(true);

        level.Game = level.Root("Game Director").AddComponent<GameDirector>();
        // Shake and impact are two components of the same type on the director's object, and each
        // keeps its own strength.
        level.Game.CameraShake = level.Game.gameObject.AddComponent<CameraShake>();
        level.Game.CameraImpact = level.Game.gameObject.AddComponent<CameraShake>();
        level.Game.MainCameraParent = new GameObject("Camera Parent").transform;
        // The camera rig hangs under the player at eye height, 1.6 m, so moving the player carries
        // the camera along.
        level.Game.MainCameraParent.SetParent(player.transform, false);
        level.Game.MainCameraParent.localPosition = new Vector3(0f, 1.6f, 0f);
        level.Game.MainCamera = new GameObject("Main Camera").AddComponent<Camera>();
        level.Game.MainCamera.transform.SetParent(level.Game.MainCameraParent, false);

        // Awake, then Start and AmountSetup in the first frame, so the plug-in's patches fire.
        level.Director = level.Root("Enemy Director").AddComponent<EnemyDirector>();
        // Pick reads totalAmount, which stays 0 until this frame's Start sets it; picking without
        // this frame would spawn nothing.
        StandIn.RunFrame(FrameTime);
        var points = generator.LevelPathPoints;
        // Every spawn object of every picked setup becomes one enemy, so a setup with two prefabs
        // spawns two.
        foreach (var prefab in level.Director.Pick().SelectMany(s => s.spawnObjects))
        {
            var enemy = Object.Instantiate(Resources.Load<GameObject>(prefab.ResourcePath)).GetComponent<EnemyParent>();
            level.Roots.Add(enemy.gameObject);
            // Listed before Spawn, so Count - 1 is this enemy's index and the enemy is already in
            // enemiesSpawned while its spawn event runs. Points cycle: with six points, enemies 1
            // to 3 go to (30, 5), (34, -10) and (40, 16), and a seventh would reuse the first.
            level.Director.enemiesSpawned.Add(enemy);
            enemy.Spawn(points[(level.Director.enemiesSpawned.Count - 1) % points.Count].transform.position);
        }
        return level;
    }

    private GameObject Root(string name)
    {
        var go = new GameObject(name);
        Roots.Add(go);
        return go;
    }

    public GameObject Box(string name, Vector3 center, Vector3 size)
    {
        var box = Root(name).AddComponent<BoxCollider>();
        box.transform.position = center;
        box.size = size;
        return box.gameObject;
    }

    /// <summary>Everything the level made goes, and a last frame lets what watched it let go.</summary>
    public void Destroy()
    {
        // DestroyImmediate removes them at once, so the last frame below already finds them gone.
        foreach (var root in Roots)
        {
            Object.DestroyImmediate(root);
        }
        // Multiplayer is static and would otherwise carry into the next level.
        SemiFunc.Multiplayer = false;
        StandIn.RunFrame(FrameTime);
    }

    public void Wait(float seconds)
    {
        // The frame count is seconds / 0.02, rounded to a whole number. wait 1 runs 50 frames,
        // wait 0.005 runs none, and a negative wait runs none.
        for (int i = 0; i < Mathf.RoundToInt(seconds / FrameTime); i++)
        {
            StandIn.RunFrame(FrameTime);
        }
    }

    /// <summary>The spawned enemy nearest the player, or null.</summary>
    public Enemy Nearest => Director.enemiesSpawned.Where(e => e && e.Spawned).Select(e => e.Enemy)
        .OrderBy(e => Vector3.Distance(e.Rigidbody.transform.position, Player.transform.position)).FirstOrDefault();

    // Each command with the count of numbers it takes.
    private static readonly Dictionary<string, int> ArgumentCounts = new()
    {
        ["wait"] = 1, ["move"] = 2, ["crouch"] = 0, ["stand"] = 0, ["hit"] = 1, ["stun"] = 1, ["grab"] = 0, ["noise"] = 2,
        ["leave"] = 0, ["spectate"] = 0, ["cutscene"] = 0, ["multiplayer"] = 0, ["status"] = 0,
    };

    public void Run(string line)
    {
        // Words split on spaces only. A blank line is skipped without an echo.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }

        Console.WriteLine("> " + line.Trim());
        // A word that is not an invariant-culture number becomes NaN, which the check below
        // rejects. Group separators are not allowed, so "move 1,5 2" cannot be read.
        var numbers = words.Skip(1).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : float.NaN).ToArray();
        if (!ArgumentCounts.TryGetValue(words[0], out var wanted))
        {
            Console.WriteLine("Unknown command: " + words[0]);
            return;
        }
        // The command must take exactly its count of numbers, or nothing runs: "wait" alone or
        // "crouch 1" is refused.
        if (numbers.Length != wanted || numbers.Any(float.IsNaN))
        {
            Console.WriteLine("Cannot read: " + line.Trim());
            return;
        }

        // Taken once, before any command runs. When no spawned enemy is left, hit, stun and grab
        // do nothing through the null checks.
        var enemy = Nearest;
        switch (words[0])
        {
            case "wait": Wait(numbers[0]); break;
            case "move": Player.transform.position = new Vector3(numbers[0], 0f, numbers[1]); break;
            case "crouch": Player.isCrouching = true; break;
            case "stand": Player.isCrouching = false; break;
            // Damage is cut to a whole number toward zero, so hit 12.9 deals 12. The direction
            // points from the player to the enemy's body.
            case "hit": enemy?.Health.Hurt((int)numbers[0], (enemy.Rigidbody.transform.position - Player.transform.position).normalized); break;
            case "stun": enemy?.Stun(numbers[0]); break;
            case "grab": enemy?.Rigidbody.Grab(Player); break;
            // A noise on the floor at (x, z) reaches every spawned enemy within 25 m of it.
            case "noise": Director.SetInvestigate(new Vector3(numbers[0], 0f, numbers[1]), 25f); break;
            // This reaches every enemy the director lists, despawned ones too, because Enemy finds
            // its component even under an inactive object.
            case "leave": Director.enemiesSpawned.ForEach(e => e.Enemy.forceLeave = true); break;
            case "spectate":
                // After DestroyImmediate, the static instance still refers to the destroyed
                // component, which tests false. The message below and the next spectate therefore
                // see no camera.
                if (SpectateCamera.instance) Object.DestroyImmediate(SpectateCamera.instance.gameObject);
                else Root("Spectate Camera").AddComponent<SpectateCamera>();
                Console.WriteLine(SpectateCamera.instance ? "Spectating." : "Back in the body.");
                break;
            // Each cutscene command adds a new controller. It is kept in Roots, so Destroy removes
            // it.
            case "cutscene": Root("Cutscene").AddComponent<CutsceneController>(); break;
            case "multiplayer":
                SemiFunc.Multiplayer = !SemiFunc.Multiplayer;
                Console.WriteLine(SemiFunc.Multiplayer ? "Multiplayer: RPCs go through the network." : "Singleplayer.");
                break;
            case "status": Console.WriteLine(Status()); break;
        }
    }

    public string Status()
    {
        // The camera's position and parent show whether something moved it away from the player's
        // eyes. Fog end reads infinity while fog is off.
        var cam = Game.MainCamera.transform;
        var lines = new List<string>
        {
            FormattableString.Invariant($"time {Time.time:F2}  health {Player.playerHealth.health}  speed x{PlayerController.instance.SpeedFactor:F2}") +
            $"  camera {cam.position} under {(cam.parent ? cam.parent.gameObject.name : "nothing")}" +
            FormattableString.Invariant($"  fog end {(RenderSettings.fog ? RenderSettings.fogEndDistance : float.PositiveInfinity):F1}")
        };
        foreach (var e in Director.enemiesSpawned)
        {
            // Despawned enemies stay listed and are marked as such.
            lines.Add($"  {e.enemyName} " + (e.Spawned ? "at " + e.Enemy.Rigidbody.transform.position : "(despawned)"));
        }
        return string.Join(Environment.NewLine, lines);
    }
}
