// Stand-in for the game that the mod plugs into (its classes live in the global namespace): the
// enemy director with the game's content (the Hunter, Valuable Thrower and Slow Walker setups and
// prefabs, laid out as DdFactory reads them), the enemy parts that spawn, move, see, get hurt and
// despawn, the local player, the game director with its camera, and SemiFunc's calls over the
// level that the host builds. Multiplayer is a switch the host sets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Photon.Pun;
using REPOLib.Modules;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Animations;
using UnityEngine.Events;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class PrefabRef
{
    public string ResourcePath;
}

public class RarityPreset : ScriptableObject { }

public class GrabForce : ScriptableObject
{
    public float amount;
}

public class EnemySetup : ScriptableObject
{
    public List<PrefabRef> spawnObjects = new();
    public RarityPreset rarityPreset;
    public bool levelsCompletedCondition;
    public int levelsCompletedMin;
    public int levelsCompletedMax;
}

public enum EnemyType { Light, Medium, Heavy, VeryHeavy }

public enum EnemyState { None, Spawn, Roaming, Despawn }

public class AudioManager
{
    public enum AudioType { Default }
}

/// <summary>Plays one of its clips once, from a short-lived object at the position.</summary>
public class Sound
{
    public AudioClip[] Sounds;
    public AudioManager.AudioType Type;
    public float Volume = 0.5f;
    public float VolumeRandom;
    public float PitchRandom;
    public float SpatialBlend;

    public AudioSource Play(Vector3 position)
    {
        // Only Volume and SpatialBlend are applied here; VolumeRandom, PitchRandom and Type are
        // ignored. The game's Sound varies volume and pitch by them on each play.
        var clip = Sounds[Random.Range(0, Sounds.Length)];
        var go = new GameObject("Sound " + clip.name);
        go.transform.position = position;
        var source = go.AddComponent<AudioSource>();
        source.spatialBlend = SpatialBlend;
        source.PlayOneShot(clip, Volume);
        Object.Destroy(go, clip.length);
        return source;
    }
}

public class EnemyDirector : MonoBehaviour
{
    public static EnemyDirector instance;
    public List<EnemySetup> enemiesDifficulty1 = GameContent.Tier(EnemyParent.Difficulty.Difficulty1);
    public List<EnemySetup> enemiesDifficulty2 = GameContent.Tier(EnemyParent.Difficulty.Difficulty2);
    public List<EnemySetup> enemiesDifficulty3 = GameContent.Tier(EnemyParent.Difficulty.Difficulty3);
    public int totalAmount;
    public List<EnemyParent> enemiesSpawned = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        // In place of the patch that the real REPOLib uses: each registered setup joins its tier.
        foreach (var setup in Enemies.Registered)
            Tier(Resources.Load<GameObject>(setup.spawnObjects[0].ResourcePath).GetComponent<EnemyParent>().difficulty).Add(setup);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() => AmountSetup();

    /// <summary>
    /// Always three here. The game's AmountSetup works the count out from how many levels the run
    /// has completed.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AmountSetup() => totalAmount = 3;

    private List<EnemySetup> Tier(EnemyParent.Difficulty d) =>
        d == EnemyParent.Difficulty.Difficulty1 ? enemiesDifficulty1 : d == EnemyParent.Difficulty.Difficulty2 ? enemiesDifficulty2 : enemiesDifficulty3;

    /// <summary>The setups the host spawns: totalAmount of them, from the hardest tier down, at random within a tier.</summary>
    public List<EnemySetup> Pick() => Enumerable.Range(0, totalAmount).Select(i =>
    {
        var tier = Tier((EnemyParent.Difficulty)(2 - i % 3));
        return tier[Random.Range(0, tier.Count)];
    }).ToList();

    /// <summary>A noise: every spawned enemy within the radius investigates it.</summary>
    public void SetInvestigate(Vector3 position, float radius)
    {
        foreach (var e in enemiesSpawned.Where(e => e && e.Spawned && Vector3.Distance(e.Enemy.transform.position, position) <= radius))
            e.Enemy.StateInvestigate.Set(position);
    }
}

/// <summary>The game's own enemies: prefabs under an inactive holder, loadable through Resources.</summary>
internal static class GameContent
{
    private static readonly Shader EnemyShader = new("Hurtable/Enemy",
        ("_AlbedoTexture", ShaderPropertyType.Texture), ("_AlbedoColor", ShaderPropertyType.Color),
        ("_MetallicTexture", ShaderPropertyType.Texture), ("_SmoothnessTexture", ShaderPropertyType.Texture),
        ("_NormalTexture", ShaderPropertyType.Texture), ("_EmissionTexture", ShaderPropertyType.Texture),
        ("_EmissionColor", ShaderPropertyType.Color), ("_ColorOverlay", ShaderPropertyType.Color),
        ("_ColorOverlayAmount", ShaderPropertyType.Float), ("_Smoothness", ShaderPropertyType.Float),
        ("_Metallic", ShaderPropertyType.Float), ("_NormalStrength", ShaderPropertyType.Float),
        ("_FresnelAmount", ShaderPropertyType.Float));

    private static List<EnemySetup>[] tiers;

    internal static List<EnemySetup> Tier(EnemyParent.Difficulty difficulty)
    {
        if (tiers == null) Build();
        return new List<EnemySetup>(tiers[(int)difficulty]);
    }

    private static void Build()
    {
        tiers = new[] { new List<EnemySetup>(), new List<EnemySetup>(), new List<EnemySetup>() };
        var holder = new GameObject("Game Content");
        holder.SetActive(false);

        var hunter = Enemy(holder, "Enemy - Hunter", EnemyParent.Difficulty.Difficulty3, 200).transform;
        hunter.Find("Enable/Controller").gameObject.AddComponent<EnemyHunter>();
        var visuals = hunter.Find("Enable/[VISUALS]").gameObject;
        visuals.AddComponent<EnemyHunterAnim>();
        visuals.AddComponent<Animator>();
        visuals.AddComponent<ParentConstraint>();
        var material = new Material(EnemyShader) { name = "Hunter" };
        material.SetColor("_ColorOverlay", new Color(1f, 0.1f, 0.1f));
        material.SetTexture("_AlbedoTexture", new Texture2D(4, 4) { name = "Hunter Albedo" });
        material.SetFloat("_FresnelAmount", 0.5f);
        foreach (var part in new[] { "Mesh Body", "Mesh Head" })
            Part(visuals.transform, part, typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterial = material;
        var body = hunter.Find("Enable/Rigidbody");
        Part(body, "Investigate Ray");
        var hum = Part(body, "Audio Source Humming", typeof(AudioSource)).GetComponent<AudioSource>();
        hum.loop = true;
        hum.outputAudioMixerGroup = new UnityEngine.Audio.AudioMixerGroup { name = "Sound" };
        var always = Part(hunter, "Always Active", typeof(EnemyHunterAlwaysActive)).transform;
        foreach (var effect in new[] { "Shoot Effect", "Hit Effect", "Teleport Effect" }) Part(always, effect);
        var death = Part(always, "Death Effect", typeof(PositionConstraint)).transform;
        foreach (var particles in new[] { "Particle Boot Right", "Particle Boot Left", "Particle Smoke", "Particle Bits Far", "Particle Bits Short" })
            Part(death, particles, typeof(ParticleSystem));

        var thrower = Enemy(holder, "Enemy - Valuable Thrower", EnemyParent.Difficulty.Difficulty2, 150).transform;
        var vision = thrower.Find("Enable/Controller").gameObject.AddComponent<EnemyVision>();
        vision.VisionTransform = Part(vision.transform, "Vision").transform;
        vision.VisionDistance = 12f;
        vision.VisionDotStanding = 0.3f;
        vision.VisionsToTriggerCrouch = 3;
        var grabForce = ScriptableObject.CreateInstance<GrabForce>();
        grabForce.name = "Light";
        grabForce.amount = 0.5f;
        thrower.Find("Enable/Rigidbody").GetComponent<EnemyRigidbody>().grabForceNeeded = grabForce;

        Enemy(holder, "Enemy - Slow Walker", EnemyParent.Difficulty.Difficulty1, 400);
    }

    private static GameObject Enemy(GameObject holder, string name, EnemyParent.Difficulty difficulty, int health)
    {
        var root = Part(holder.transform, name, typeof(EnemyParent));
        var parent = root.GetComponent<EnemyParent>();
        parent.enemyName = name.Substring("Enemy - ".Length);
        parent.difficulty = difficulty;
        parent.EnableObject = Part(root.transform, "Enable");
        parent.EnableObject.SetActive(false);
        var physRoot = parent.EnableObject.transform;
        Part(physRoot, "Controller", typeof(Enemy), typeof(NavMeshAgent), typeof(EnemyNavMeshAgent), typeof(EnemyHealth),
            typeof(EnemyStateSpawn), typeof(EnemyStateDespawn), typeof(EnemyStateInvestigate), typeof(PhotonView))
            .GetComponent<EnemyHealth>().health = health;
        // The body floats at its pivot height over the floor; the visuals follow a point at its feet.
        var body = Part(physRoot, "Rigidbody", typeof(Rigidbody), typeof(EnemyRigidbody));
        body.transform.localPosition = new Vector3(0f, 0.76f, 0f);
        Part(body.transform, "Visuals Follow").transform.localPosition = new Vector3(0f, -0.76f, 0f);
        Part(physRoot, "[VISUALS]");

        var setup = ScriptableObject.CreateInstance<EnemySetup>();
        setup.name = name;
        setup.rarityPreset = ScriptableObject.CreateInstance<RarityPreset>();
        setup.spawnObjects.Add(new PrefabRef { ResourcePath = "Enemies/" + name });
        Resources.registry["Enemies/" + name] = root;
        tiers[(int)difficulty].Add(setup);
        return root;
    }

    private static GameObject Part(Transform parent, string name, params Type[] components)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        foreach (var c in components) go.AddComponent(c);
        return go;
    }
}

public class EnemyParent : MonoBehaviour
{
    public enum Difficulty { Difficulty1, Difficulty2, Difficulty3 }

    public string enemyName;
    public string enemyNameLocalized;
    public Difficulty difficulty;
    public float SpawnedTimeMin = 40f;
    public float SpawnedTimeMax = 60f;
    public GameObject EnableObject;
    public bool Spawned;
    public float SpawnedTimer;

    public Enemy Enemy => EnableObject.GetComponentInChildren<Enemy>(true);

    public void Spawn(Vector3 position)
    {
        transform.position = position;
        EnableObject.SetActive(true);
        Spawned = true;
        SpawnedTimer = Random.Range(SpawnedTimeMin, SpawnedTimeMax);
        Enemy.CurrentState = EnemyState.Spawn;
        Enemy.GetComponent<EnemyStateSpawn>().OnSpawn.Invoke();
    }

    public void SpawnedTimerSet(float time) => SpawnedTimer = time;

    public void Despawn()
    {
        Spawned = false;
        Enemy.GetComponent<EnemyStateDespawn>().OnDespawn.Invoke();
        EnableObject.SetActive(false);
    }

    private void Update()
    {
        if (Spawned && (SpawnedTimer -= Time.deltaTime) <= 0f) Enemy.CurrentState = EnemyState.Despawn;
    }
}

public class Enemy : MonoBehaviour
{
    public EnemyState CurrentState;
    public EnemyType Type;
    public Transform KillLookAtTransform;
    public bool HasJump;
    public EnemyJump Jump;
    public EnemyParent EnemyParent;
    public EnemyNavMeshAgent NavMeshAgent;
    public EnemyRigidbody Rigidbody;
    public EnemyVision Vision;
    public EnemyStateInvestigate StateInvestigate;
    public EnemyHealth Health;
    /// <summary>Set by the host; the enemy's AI asks SemiFunc.EnemyForceLeave, and EnemyLeaveStart clears it.</summary>
    public bool forceLeave;
    private float stunTimer;

    private void Awake()
    {
        EnemyParent = GetComponentInParent<EnemyParent>();
        NavMeshAgent = GetComponent<EnemyNavMeshAgent>();
        Rigidbody = EnemyParent.EnableObject.GetComponentInChildren<EnemyRigidbody>(true);
        Vision = GetComponent<EnemyVision>();
        StateInvestigate = GetComponent<EnemyStateInvestigate>();
        Health = GetComponent<EnemyHealth>();
    }

    public bool IsStunned() => stunTimer > 0f;

    public void Stun(float time) => stunTimer = time;

    private void Update() => stunTimer -= Time.deltaTime;
}

public class EnemyJump : MonoBehaviour
{
    public bool jumping;
}

/// <summary>Moves the controller straight to its destination at its speed, unless stopped.</summary>
public class EnemyNavMeshAgent : MonoBehaviour
{
    private NavMeshAgent agent;
    private Vector3 destination;
    private bool hasPath;
    private float stopTimer, overrideTimer, overrideSpeed;

    public Vector3 AgentVelocity { get; private set; }

    private void Awake() => agent = GetComponent<NavMeshAgent>();

    public void SetDestination(Vector3 position)
    {
        destination = position;
        hasPath = true;
    }

    public void ResetPath() => hasPath = false;

    public void Warp(Vector3 position, bool keepPath = false) => transform.position = position;

    public void Stop(float time) => stopTimer = time;

    public void OverrideAgent(float speed, float acceleration, float time)
    {
        overrideSpeed = speed;
        overrideTimer = time;
    }

    private void Update()
    {
        stopTimer -= Time.deltaTime;
        overrideTimer -= Time.deltaTime;
        var from = transform.position;
        if (hasPath && stopTimer <= 0f)
            transform.position = Vector3.MoveTowards(from, destination, (overrideTimer > 0f ? overrideSpeed : agent.speed) * Time.deltaTime);
        AgentVelocity = (transform.position - from) / Time.deltaTime;
    }
}

/// <summary>
/// The body follows the controller across the floor in the fixed step. Its height is left to what
/// lifts it, and its vertical speed dies out.
/// </summary>
public class EnemyRigidbody : MonoBehaviour
{
    private const float FollowSpeed = 5f;
    public Rigidbody rb;
    public GrabForce grabForceNeeded;
    public bool grabbed;
    public PlayerAvatar onGrabbedPlayerAvatar;
    public UnityEvent onGrabbed = new();
    public float notMovingTimer;
    private Enemy enemy;
    private float overrideTimer, overrideSpeed, grabTimer;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        enemy = GetComponentInParent<EnemyParent>().Enemy;
    }

    public void OverrideFollowPosition(float time, float speed, float speedMax = -1f)
    {
        overrideTimer = time;
        overrideSpeed = speed;
    }

    /// <summary>A player takes hold of him for a second.</summary>
    public void Grab(PlayerAvatar player)
    {
        grabbed = true;
        grabTimer = 1f;
        onGrabbedPlayerAvatar = player;
        onGrabbed.Invoke();
    }

    private void FixedUpdate()
    {
        var dt = Time.fixedDeltaTime;
        grabbed = (grabTimer -= dt) > 0f;
        var speed = (overrideTimer -= dt) > 0f ? overrideSpeed : FollowSpeed;
        var flat = (enemy.transform.position - rb.position) / dt;
        flat.y = 0f;
        if (flat.magnitude > speed) flat = flat.normalized * speed;
        rb.linearVelocity = new Vector3(flat.x, rb.linearVelocity.y * 0.5f, flat.z);
        notMovingTimer = flat.magnitude < 0.1f ? notMovingTimer + dt : 0f;
    }
}

/// <summary>
/// Five times a second, fires for each player within VisionDistance, in front of the eye, with a
/// clear line.
/// </summary>
public class EnemyVision : MonoBehaviour
{
    public Transform VisionTransform;
    public float VisionDistance = 10f;
    public float VisionDistanceClose = 3f;
    public float VisionDistanceCloseCrouch = 2f;
    public float VisionDotStanding = 0.4f;
    public float VisionDotCrouch = 0.5f;
    public float VisionDotCrawl = 0.7f;
    public int VisionsToTriggerCrouch = 4;
    public int VisionsToTriggerCrawl = 6;
    public UnityEvent onVisionTriggered = new();
    public PlayerAvatar onVisionTriggeredPlayer;
    private float checkTimer;

    private void Update()
    {
        if (!VisionTransform || (checkTimer -= Time.deltaTime) > 0f) return;
        checkTimer = 0.2f;
        var eye = VisionTransform.position;
        foreach (var player in SemiFunc.PlayerGetList().ToArray())
        {
            var to = player.PlayerVisionTarget.VisionTransform.position - eye;
            // Here one sighting fires at once, and only the standing cone and VisionDistance are
            // checked. The game's EnemyVision uses the crouch and crawl cones and close distances,
            // and needs several sightings (VisionsToTriggerCrouch, VisionsToTriggerCrawl) before
            // it fires for a crouching or crawling player.
            if (player.isDisabled || player.deadSet || to.magnitude > VisionDistance ||
                Vector3.Dot(VisionTransform.forward, to.normalized) < VisionDotStanding ||
                Physics.Raycast(eye, to, to.magnitude, SemiFunc.LayerMaskGetVisionObstruct())) continue;
            onVisionTriggeredPlayer = player;
            onVisionTriggered.Invoke();
        }
    }
}

public class EnemyHealth : MonoBehaviour
{
    public int health = 100;
    public Vector3 hurtDirection;
    public UnityEvent onHurt = new();
    public UnityEvent onDeath = new();
#pragma warning disable CS0169 // set through reflection, by the mod
    private Transform meshParent;
#pragma warning restore CS0169
    private int healthCurrent;

    private void Awake() => healthCurrent = health;

    /// <summary>From the host: health goes down; at 0 he dies, once.</summary>
    public void Hurt(int damage, Vector3 direction)
    {
        if (healthCurrent <= 0) return;
        healthCurrent -= damage;
        hurtDirection = direction;
        onHurt.Invoke();
        if (healthCurrent <= 0) onDeath.Invoke();
    }
}

public class EnemyStateSpawn : MonoBehaviour
{
    public UnityEvent OnSpawn = new();
}

public class EnemyStateDespawn : MonoBehaviour
{
    public UnityEvent OnDespawn = new();
}

public class EnemyStateInvestigate : MonoBehaviour
{
    public UnityEvent onInvestigateTriggered = new();
    public Vector3 onInvestigateTriggeredPosition;

    public void Set(Vector3 position)
    {
        onInvestigateTriggeredPosition = position;
        onInvestigateTriggered.Invoke();
    }
}

public class EnemyHunter : MonoBehaviour { }

public class EnemyHunterAnim : MonoBehaviour { }

public class EnemyHunterAlwaysActive : MonoBehaviour { }

public class PlayerTumble : MonoBehaviour { }

public class PlayerAvatar : MonoBehaviour
{
    public static PlayerAvatar instance;
    internal static readonly List<PlayerAvatar> all = new();
    public string playerName = "Player";
    public bool isLocal = true;
    public bool isDisabled;
    public bool deadSet;
    public bool isCrouching;
    public PhotonView photonView;
    public PlayerHealth playerHealth;
    public PlayerVisionTarget PlayerVisionTarget;
    public PlayerAvatarVisuals playerAvatarVisuals;
    public PlayerLocalCamera localCamera;

    private void Awake()
    {
        if (isLocal) instance = this;
        photonView = GetComponent<PhotonView>();
        playerHealth = GetComponent<PlayerHealth>();
        PlayerVisionTarget = GetComponent<PlayerVisionTarget>();
        playerAvatarVisuals = GetComponent<PlayerAvatarVisuals>();
        localCamera = GetComponent<PlayerLocalCamera>();
    }

    private void OnEnable() => all.Add(this);

    private void OnDisable() => all.Remove(this);
}

/// <summary>The point enemies look at: eye height, lower when crouching.</summary>
public class PlayerVisionTarget : MonoBehaviour
{
    public Transform VisionTransform;

    private void Awake()
    {
        VisionTransform = new GameObject("Vision Target").transform;
        VisionTransform.SetParent(transform, false);
        Update();
    }

    private void Update() => VisionTransform.localPosition = new Vector3(0f, GetComponent<PlayerAvatar>().isCrouching ? 0.5f : 1.6f, 0f);
}

public class PlayerHealth : MonoBehaviour
{
    public int health = 100;

    public void HurtOther(int damage, Vector3 hurtPosition, bool savingGrace, int enemyIndex = -1, bool ignoreInvincible = false)
    {
        var avatar = GetComponent<PlayerAvatar>();
        if (avatar.deadSet) return;
        health = Math.Max(0, health - damage);
        avatar.deadSet = health == 0;
    }
}

public class PlayerAvatarVisuals : MonoBehaviour
{
    /// <summary>While above 0, the local player's own body is drawn.</summary>
    public float showSelfTimer;

    public void ShowSelfOverride(float time) => showSelfTimer = time;

    private void Update() => showSelfTimer -= Time.deltaTime;
}

public class PlayerLocalCamera : MonoBehaviour
{
    public void Teleported() { }
}

public class PlayerController : MonoBehaviour
{
    public static PlayerController instance;
    public float playerOriginalMoveSpeed = 3f;
    private float overrideSpeed = 1f, overrideTimer;

    public float SpeedFactor => overrideTimer > 0f ? overrideSpeed : 1f;

    private void Awake() => instance = this;

    public void OverrideSpeed(float speedMulti, float time)
    {
        overrideSpeed = speedMulti;
        overrideTimer = time;
    }

    private void Update() => overrideTimer -= Time.deltaTime;
}

public class GameDirector : MonoBehaviour
{
    public static GameDirector instance;
    public Camera MainCamera;
    public Transform MainCameraParent;
    public CameraShake CameraShake;
    public CameraShake CameraImpact;

    private void Awake() => instance = this;
}

/// <summary>How hard the camera shakes: full within distanceMin of it, none past distanceMax.</summary>
public class CameraShake : MonoBehaviour
{
    public float Strength;
    private float timer;

    public void ShakeDistance(float strength, float distanceMin, float distanceMax, Vector3 position, float time)
    {
        var d = Vector3.Distance(GameDirector.instance.MainCamera.transform.position, position);
        Strength = Mathf.Max(Strength, strength * (1f - Mathf.Clamp01((d - distanceMin) / (distanceMax - distanceMin))));
        timer = Mathf.Max(timer, time);
    }

    private void Update()
    {
        if ((timer -= Time.deltaTime) <= 0f) Strength = 0f;
    }
}

public class SpectateCamera : MonoBehaviour
{
    public static SpectateCamera instance;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() => instance = this;
}

public class CutsceneController : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { }
}

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;
    public bool Generated;
    public List<LevelPoint> LevelPathPoints = new();

    private void Awake() => Instance = this;
}

public class LevelPoint : MonoBehaviour { }

public static class SemiFunc
{
    /// <summary>The host's switch. This machine is always the master.</summary>
    public static bool Multiplayer;

    public static bool IsMultiplayer() => Multiplayer;
    public static bool IsMasterClientOrSingleplayer() => true;
    public static bool MasterOnlyRPC(PhotonMessageInfo info) => !Multiplayer || (info.Sender != null && info.Sender.IsMasterClient);
    public static List<PlayerAvatar> PlayerGetList() => PlayerAvatar.all;
    public static LayerMask LayerMaskGetVisionObstruct() => LayerMask.GetMask("Default");
    public static int EnemyGetIndex(Enemy enemy) => EnemyDirector.instance ? EnemyDirector.instance.enemiesSpawned.IndexOf(enemy.EnemyParent) : -1;
    public static bool EnemySpawn(Enemy enemy) => enemy.CurrentState == EnemyState.Spawn;
    public static bool EnemySpawnIdlePause() => false;
    public static bool EnemyForceLeave(Enemy enemy) => enemy.forceLeave;
    public static void EnemyLeaveStart(Enemy enemy) => enemy.forceLeave = false;
    public static void EnemyCartJump(Enemy enemy) { }
    public static void EnemyCartJumpReset(Enemy enemy) { }
    public static void PlayerCameraRevisionImpulse() { }
    public static void PlayerCameraVisibilityRefresh() { }

    /// <summary>
    /// doRaycastCheck and layerMask are ignored here, so a wall never hides a player. The game's
    /// SemiFunc casts a ray to the player when doRaycastCheck is set.
    /// </summary>
    public static PlayerAvatar PlayerGetNearestPlayerAvatarWithinRange(float range, Vector3 position, bool doRaycastCheck, LayerMask layerMask) =>
        PlayerAvatar.all.Where(p => !p.isDisabled && !p.deadSet && Vector3.Distance(p.transform.position, position) <= range)
            .OrderBy(p => Vector3.Distance(p.transform.position, position)).FirstOrDefault();

    public static LevelPoint LevelPointGet(Vector3 position, float minDistance, float maxDistance) =>
        AnyOf(Points.Where(p => Between(Vector3.Distance(p.transform.position, position), minDistance, maxDistance)));

    public static LevelPoint LevelPointGetPlayerDistance(Vector3 position, float minDistance, float maxDistance, bool startRoomCheck) =>
        AnyOf(Points.Where(p => Between(PlayerDistance(p), minDistance, maxDistance)));

    public static LevelPoint LevelPointGetFurthestFromPlayer(Vector3 position, float minDistance) =>
        Points.Where(p => Vector3.Distance(p.transform.position, position) >= minDistance).OrderByDescending(PlayerDistance).FirstOrDefault();

    private static IEnumerable<LevelPoint> Points =>
        LevelGenerator.Instance ? LevelGenerator.Instance.LevelPathPoints.Where(p => p) : Enumerable.Empty<LevelPoint>();

    private static float PlayerDistance(LevelPoint p) =>
        PlayerAvatar.all.Select(a => Vector3.Distance(a.transform.position, p.transform.position)).DefaultIfEmpty(float.PositiveInfinity).Min();

    private static bool Between(float d, float min, float max) => d >= min && d <= max;

    private static LevelPoint AnyOf(IEnumerable<LevelPoint> points)
    {
        var list = points.ToList();
        return list.Count == 0 ? null : list[Random.Range(0, list.Count)];
    }
}
