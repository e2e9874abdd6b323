/*
 * Runs a networked enemy as a host-driven state machine. Each frame the host ticks the current
 * state, steers through the nav agent and changes state only through UpdateState, whose RPC makes
 * every peer reset the same fields and clock. Hold marks a player as held on all peers and starts
 * DdHijack for the local one. While the enemy sees the held player, gaze charge builds, and after
 * the delay it deals damage once per whole second. If a player is visible only from low down,
 * Stoop and Reach crouch toward him and claw. Sight tests are cached per player for 0.1 s, and a
 * static list of live instances stops two of them holding one player.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.AI;

namespace Dordolec;

/// <summary>
/// Only the host runs state logic; other peers advance the clock and gaze charge and otherwise
/// react to the RPCs at the bottom.
/// </summary>
public class DdAI : MonoBehaviour
{
	/// <summary>
	/// States travel as their int cast in UpdateStateRPC and are cast back on arrival, so they are
	/// matched by position in this list.
	/// </summary>
	public enum State
	{
		Spawn,
		Idle,
		Roam,
		Investigate,
		Hold,
		Attack,
		Leave,
		Despawn,
		Stoop,
		Reach
	}

	/// <summary>
	/// Sent as an int through SfxRPC, which acts only on Hit.
	/// </summary>
	private enum Sfx
	{
		Hit
	}

	/// <summary>
	/// Seconds on the state clock: how long the notice, the claw and the reach last, when the claw
	/// and the reach land and tear, and how long a held player may be out of sight before he lets go.
	/// </summary>
	internal const float NoticeLength = 1f;

	internal const float AttackLength = 1.1f;

	internal const float AttackHit = 0.53f;

	internal const float AttackTear = 0.15f;

	internal const float ReachLength = 1.27f;

	internal const float ReachHit = 0.6f;

	internal const float ReachTear = 0.25f;

	/// <summary>
	/// Compared with holdLostTimer in StateHold; OnVisionTriggered also zeroes that timer whenever
	/// the held player is sighted.
	/// </summary>
	private const float LostSightRelease = 0.8f;

	public ParticleSystem particleBits;

	public ParticleSystem particleImpact;

	public ParticleSystem particleDirectionalBits;

	public ParticleSystem particleSmoke;

	public Transform deathEffect;

	public Sound spawnSound;

	public Sound despawnSound;

	public Sound deathSound;

	public Sound hitSound;

	public DdVisuals visuals;

	/// <summary>
	/// When true, the next tick of the current state runs its entry block. UpdateStateRPC sets it,
	/// and so does the frame a stun ends.
	/// </summary>
	private bool stateImpulse = true;

	/// <summary>
	/// Written only in UpdateStateRPC, so host and clients change it at the same point.
	/// </summary>
	internal State currentState;

	internal PlayerAvatar playerTarget;

	/// <summary>
	/// Non-null only between two HoldRPC calls; StateHold falls back to Idle as soon as this
	/// differs from playerTarget.
	/// </summary>
	internal PlayerAvatar heldPlayer;

	internal Enemy enemy;

	internal PhotonView photonView;

	/// <summary>
	/// Per-state countdown whose meaning each state sets in its entry block; zeroed on every state
	/// change.
	/// </summary>
	private float stateTimer;

	/// <summary>
	/// Seconds since the current state began. It runs on every peer, so clients can time animations
	/// from it through StateClock.
	/// </summary>
	private float stateClock;

	/// <summary>
	/// One-shot guard for the claw in Attack and Reach and for the despawn call, so each fires once
	/// per state entry.
	/// </summary>
	private bool actionDone;

	private bool wasStunned;

	private Vector3 agentDestination;

	private Vector3 lastSeenPosition;

	/// <summary>
	/// Seconds of sight gathered in Hold. It is zeroed on each state change and restored from
	/// gazeSaved in StateHold.
	/// </summary>
	private float gazeCharge;

	/// <summary>
	/// Seconds of charge before the gaze starts to hurt. It stays at 2 until StateHold or GazeRPC
	/// loads the configured value.
	/// </summary>
	private float gazeDelay = 2f;

	private bool gazeSeeing;

	/// <summary>
	/// Together with gazeSentSeeing, lets StateHold send GazeRPC only when the sight state changes,
	/// not every frame.
	/// </summary>
	private bool gazeSent;

	private bool gazeSentSeeing;

	/// <summary>
	/// Damage ticks already dealt in this hold, so each whole second past the delay hurts once.
	/// </summary>
	private int gazeTicks;

	private float holdLostTimer;

	private float voiceCooldown;

	private float holdVoiceTimer;

	/// <summary>
	/// Starts at 2, so a new instance cannot steal in its first two seconds; Release refills it
	/// after each hold.
	/// </summary>
	private float stealCooldown = 2f;

	/// <summary>
	/// Time.time of the last real sight test, used with losFor to throttle Sight.
	/// </summary>
	private float losTimer;

	private float senseTimer;

	private float stoopLostTimer;

	/// <summary>
	/// -1 means no peek delay has been drawn yet in this stoop.
	/// </summary>
	private float peekTimer;

	private float reachCooldown;

	/// <summary>
	/// Delays the first idle line by 8 s, then Chatter rerolls it.
	/// </summary>
	private float chatterTimer = 8f;

	private float stoopSeeTimer;

	/// <summary>
	/// Gaze charge saved on leaving Hold; gazeSavedFor and gazeSavedTime let a quick re-hold of the
	/// same player resume it. The -99 start makes the 6 s check fail until a save exists.
	/// </summary>
	private float gazeSaved;

	private PlayerAvatar gazeSavedFor;

	private float gazeSavedTime = -99f;

	/// <summary>
	/// Results of the last Sight call for losFor, one for eye height and one for low height.
	/// </summary>
	private bool eyeCached;

	private bool lowCached;

	private PlayerAvatar losFor;

	/// <summary>
	/// Time spent tipped past 30°; SelfRight acts only after 0.6 s of it.
	/// </summary>
	private float tippedTimer;

	/// <summary>
	/// Fraction of the delay already charged, from 0 to 1; a charge of 1.5 against a delay of 2
	/// gives 0.75. A delay near zero returns 1 at once rather than dividing by it.
	/// </summary>
	internal float GazeBuild
	{
		get
		{
			if (currentState == State.Hold && heldPlayer)
			{
				if (!(gazeDelay > 0.01f))
				{
					return 1f;
				}
				return Mathf.Clamp01(gazeCharge / gazeDelay);
			}
			return 0f;
		}
	}

	internal bool GazeBurning
	{
		get
		{
			if (currentState == State.Hold && heldPlayer)
			{
				return gazeCharge >= gazeDelay;
			}
			return false;
		}
	}

	/// <summary>
	/// Seconds since the last damage pulse while burning. A charge of 3.3 with a delay of 2 gives
	/// 1.3 % 1 = 0.3; 99 means not burning.
	/// </summary>
	internal float GazeSincePulse
	{
		get
		{
			if (!GazeBurning)
			{
				return 99f;
			}
			return (gazeCharge - gazeDelay) % 1f;
		}
	}

	internal bool GazeSeeing => gazeSeeing;

	/// <summary>
	/// Every enabled instance, kept by OnEnable and OnDisable, so HeldByOther can scan them.
	/// </summary>
	private static readonly List<DdAI> All = new List<DdAI>();

	/// <summary>
	/// Hypothetical values GrabRange 1.5 and CloseSenseRange 4 give max(3, 3.5) = 3.5 m.
	/// </summary>
	private static float ReachRange => Mathf.Max(DdPlugin.GrabRange.Value + 1.5f, DdPlugin.CloseSenseRange.Value - 0.5f);

	private void OnEnable()
	{
		All.Add(this);
	}

	private void OnDisable()
	{
		All.Remove(this);
	}

	/// <summary>
	/// Linear scan of All that skips this instance and destroyed entries.
	/// </summary>
	private bool HeldByOther(PlayerAvatar p)
	{
		foreach (DdAI item in All)
		{
			if (item && item != this && item.heldPlayer == p)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Needs these components on the same object and a parent transform. The "Rigidbody" sibling is
	/// looked up by name, and the grab listener is added only if it is found.
	/// </summary>
	private void Awake()
	{
		enemy = GetComponent<Enemy>();
		photonView = GetComponent<PhotonView>();
		GetComponent<EnemyVision>().onVisionTriggered.AddListener(OnVisionTriggered);
		GetComponent<EnemyStateInvestigate>().onInvestigateTriggered.AddListener(OnInvestigate);
		GetComponent<EnemyStateSpawn>().OnSpawn.AddListener(OnSpawn);
		GetComponent<EnemyStateDespawn>().OnDespawn.AddListener(OnDespawn);
		EnemyHealth health = GetComponent<EnemyHealth>();
		health.onHurt.AddListener(OnHurt);
		health.onDeath.AddListener(OnDeath);
		EnemyRigidbody body = transform.parent.Find("Rigidbody")?.GetComponent<EnemyRigidbody>();
		if (body)
		{
			body.onGrabbed.AddListener(OnGrabbed);
		}
	}

	private static bool IsHost => SemiFunc.IsMasterClientOrSingleplayer();

	private int EnemyIndex => SemiFunc.EnemyGetIndex(enemy);

	internal float StateClock => stateClock;

	/// <summary>
	/// A positive configured speed wins. Otherwise the player's walk speed, or 2.5 if none is
	/// known, is scaled and clamped to 0.8–4.5. For example, 2.5 × 0.5 × 1.2 = 1.5.
	/// </summary>
	internal static float StalkSpeed
	{
		get
		{
			if (DdPlugin.StalkSpeed.Value > 0f)
			{
				return DdPlugin.StalkSpeed.Value;
			}
			PlayerController instance = PlayerController.instance;
			float walkSpeed = instance ? instance.playerOriginalMoveSpeed : 0f;
			if (walkSpeed <= 0.1f)
			{
				walkSpeed = 2.5f;
			}
			return Mathf.Clamp(walkSpeed * DdPlugin.SlowMultiplier.Value * DdPlugin.StalkSpeedBonus.Value, 0.8f, 4.5f);
		}
	}

	/// <summary>
	/// The clock and gaze charge advance on every peer, so client gauges keep moving between
	/// GazeRPC updates. Everything after the host check runs only on the host once the level
	/// exists.
	/// </summary>
	private void Update()
	{
		stateClock += Time.deltaTime;
		if (currentState == State.Hold && gazeSeeing && !enemy.IsStunned())
		{
			gazeCharge += Time.deltaTime;
		}
		if (!IsHost || !LevelGenerator.Instance || !LevelGenerator.Instance.Generated)
		{
			return;
		}
		voiceCooldown -= Time.deltaTime;
		stealCooldown -= Time.deltaTime;
		reachCooldown -= Time.deltaTime;
		// The engine's despawn overrides any state: the enemy lets go and runs its own despawn
		// countdown.
		if (enemy.CurrentState == EnemyState.Despawn && currentState != State.Despawn)
		{
			Release();
			UpdateState(State.Despawn);
		}
		// A stun drops any hold or claw and sends the enemy to search the last seen spot. The
		// return skips state ticking for the whole stun.
		if (enemy.IsStunned())
		{
			if (!wasStunned)
			{
				wasStunned = true;
				Say(Voice.Stun, force: true);
			}
			if (currentState == State.Hold || currentState == State.Attack || currentState == State.Stoop || currentState == State.Reach)
			{
				Release();
				agentDestination = lastSeenPosition;
				UpdateState(State.Investigate);
			}
			return;
		}
		// The frame the stun ends, the current state's entry block runs again and re-primes its
		// timers.
		if (wasStunned)
		{
			wasStunned = false;
			stateImpulse = true;
		}
		// In these states the enemy senses nearby players itself; CloseSense throttles this to
		// every 0.25 s.
		if (Calm)
		{
			CloseSense();
		}
		switch (currentState)
		{
		case State.Spawn:
			StateSpawn();
			break;
		case State.Idle:
			StateIdle();
			FaceVelocity();
			break;
		case State.Roam:
			StateRoam();
			FaceVelocity();
			break;
		case State.Investigate:
			StateInvestigate();
			FaceVelocity();
			break;
		case State.Hold:
			StateHold();
			break;
		case State.Attack:
			StateAttack();
			break;
		case State.Leave:
			StateLeave();
			FaceVelocity();
			break;
		case State.Despawn:
			StateDespawn();
			break;
		case State.Stoop:
			StateStoop();
			break;
		case State.Reach:
			StateReach();
			break;
		}
	}

	/// <summary>
	/// The host only. Stair help is limited to states that walk the nav agent.
	/// </summary>
	private void FixedUpdate()
	{
		if (IsHost)
		{
			SelfRight();
			if (currentState == State.Roam || currentState == State.Investigate || currentState == State.Hold || currentState == State.Leave || currentState == State.Stoop)
			{
				StairAssist.FixedTick(enemy, DdFactory.PivotHeight, 0.31f);
			}
		}
	}

	/// <summary>
	/// Rights a tipped body after 0.6 s, turning toward upright at 240°/s and keeping its yaw.
	/// Nothing happens while kinematic, grabbed, stunned or despawning.
	/// </summary>
	private void SelfRight()
	{
		EnemyRigidbody rigidbody = enemy.Rigidbody;
		Rigidbody rb = rigidbody ? rigidbody.rb : null;
		if (!rb || rb.isKinematic)
		{
			return;
		}
		if (Vector3.Angle(rb.transform.up, Vector3.up) < 30f || rigidbody.grabbed || enemy.IsStunned() || currentState == State.Despawn)
		{
			tippedTimer = 0f;
			return;
		}
		tippedTimer += Time.fixedDeltaTime;
		if (tippedTimer < 0.6f)
		{
			return;
		}
		// The heading falls back from this transform to the body and then to world forward, so
		// LookRotation never gets a zero vector.
		Vector3 heading = Vector3.ProjectOnPlane(transform.forward, Vector3.up);
		if (heading.sqrMagnitude < 0.01f)
		{
			heading = Vector3.ProjectOnPlane(rb.transform.forward, Vector3.up);
		}
		if (heading.sqrMagnitude < 0.01f)
		{
			heading = Vector3.forward;
		}
		Quaternion upright = Quaternion.LookRotation(heading.normalized, Vector3.up);
		// Halving the spin each physics step keeps it from fighting the corrective rotation.
		rb.angularVelocity *= 0.5f;
		rb.MoveRotation(Quaternion.RotateTowards(rb.rotation, upright, 240f * Time.fixedDeltaTime));
		if (Physics.Raycast(rb.position + Vector3.up * 0.3f, Vector3.down, out var hitInfo, 3f, LayerMask.GetMask("Default"), QueryTriggerInteraction.Ignore))
		{
			// Lift toward PivotHeight above the ground hit, the same height given to StairAssist. Upward
			// speed is 6 × the gap, capped at 4, so 0.5 m low gives 3 m/s.
			float gap = hitInfo.point.y + DdFactory.PivotHeight - rb.position.y;
			Vector3 linearVelocity = rb.linearVelocity;
			// Horizontal speed is damped by 0.8 each step, and upward speed is only ever raised,
			// never cut.
			rb.linearVelocity = new Vector3(linearVelocity.x * 0.8f, (gap > 0f) ? Mathf.Max(linearVelocity.y, Mathf.Min(gap * 6f, 4f)) : linearVelocity.y, linearVelocity.z * 0.8f);
		}
	}

	/// <summary>
	/// Waits 0.4 s, then asks the parent to despawn once. If the engine leaves despawn first, the
	/// enemy returns to Idle.
	/// </summary>
	private void StateDespawn()
	{
		if (stateImpulse)
		{
			stateImpulse = false;
			actionDone = false;
			enemy.NavMeshAgent.ResetPath();
			enemy.NavMeshAgent.Warp(enemy.Rigidbody.transform.position, false);
			stateTimer = 0.4f;
		}
		if (enemy.CurrentState != EnemyState.Despawn)
		{
			UpdateState(State.Idle);
			return;
		}
		stateTimer -= Time.deltaTime;
		if (!actionDone && stateTimer <= 0f)
		{
			actionDone = true;
			enemy.EnemyParent.Despawn();
		}
	}

	private void StateSpawn()
	{
		if (stateImpulse)
		{
			stateImpulse = false;
			stateTimer = 1f;
		}
		stateTimer -= Time.deltaTime;
		if (stateTimer <= 0f)
		{
			UpdateState(State.Idle);
		}
	}

	/// <summary>
	/// Idles for 3–7 s, then roams. The force-leave check comes after the timer, so it takes
	/// priority in the same frame. Both stay frozen during the spawn pause.
	/// </summary>
	private void StateIdle()
	{
		if (stateImpulse)
		{
			stateImpulse = false;
			enemy.NavMeshAgent.ResetPath();
			enemy.NavMeshAgent.Warp(enemy.Rigidbody.transform.position, false);
			stateTimer = Random.Range(3f, 7f);
		}
		Chatter();
		if (!SemiFunc.EnemySpawnIdlePause())
		{
			stateTimer -= Time.deltaTime;
			if (stateTimer <= 0f)
			{
				UpdateState(State.Roam);
			}
			if (SemiFunc.EnemyForceLeave(enemy))
			{
				UpdateState(State.Leave);
			}
		}
	}

	/// <summary>
	/// Targets a level point 5–15 m away, or any point, jittered by up to 3 m and kept only if it
	/// is on the navmesh with ground within 5 m below. Otherwise the destination is the enemy's own
	/// position, which ends the roam next frame through the 1 m check.
	/// </summary>
	private void StateRoam()
	{
		if (stateImpulse)
		{
			stateImpulse = false;
			enemy.NavMeshAgent.ResetPath();
			enemy.NavMeshAgent.Warp(enemy.Rigidbody.transform.position, false);
			LevelPoint point = SemiFunc.LevelPointGet(transform.position, 5f, 15f) ?? SemiFunc.LevelPointGet(transform.position, 0f, 999f);
			agentDestination = transform.position;
			if (point && NavMesh.SamplePosition(point.transform.position + Random.insideUnitSphere * 3f, out NavMeshHit hit, 5f, NavMesh.AllAreas) && Physics.Raycast(hit.position, Vector3.down, 5f, LayerMask.GetMask("Default")))
			{
				agentDestination = hit.position;
			}
			stateTimer = 10f;
		}
		Chatter();
		enemy.NavMeshAgent.SetDestination(agentDestination);
		enemy.NavMeshAgent.OverrideAgent(DdPlugin.WalkSpeed.Value, 6f, 0.2f);
		// The 10 s timer drains only while the body has been still for over 2 s, so a roam that
		// keeps moving ends only on arrival.
		if (enemy.Rigidbody.notMovingTimer > 2f)
		{
			stateTimer -= Time.deltaTime;
		}
		if (stateTimer <= 0f || Vector3.Distance(transform.position, agentDestination) < 1f)
		{
			UpdateState(State.Idle);
		}
		if (SemiFunc.EnemyForceLeave(enemy))
		{
			UpdateState(State.Leave);
		}
	}

	/// <summary>
	/// The 8 s timer drains at a quarter rate always, and at full rate on top while stuck. A moving
	/// search lasts up to 32 s; a stuck one drains 1.25/s, about 6.4 s.
	/// </summary>
	private void StateInvestigate()
	{
		if (stateImpulse)
		{
			stateImpulse = false;
			stateTimer = 8f;
			enemy.Rigidbody.notMovingTimer = 0f;
		}
		enemy.NavMeshAgent.SetDestination(agentDestination);
		enemy.NavMeshAgent.OverrideAgent(DdPlugin.WalkSpeed.Value * 1.7f, 6f, 0.2f);
		SemiFunc.EnemyCartJump(enemy);
		if (enemy.Rigidbody.notMovingTimer > 2f)
		{
			stateTimer -= Time.deltaTime;
		}
		stateTimer -= Time.deltaTime * 0.25f;
		// The search never ends in mid-jump, because cart-jump state must be reset on the ground.
		if ((stateTimer <= 0f || Vector3.Distance(enemy.Rigidbody.transform.position, agentDestination) < 1.5f) && (!enemy.HasJump || !enemy.Jump.jumping))
		{
			SemiFunc.EnemyCartJumpReset(enemy);
			UpdateState(State.Idle);
		}
		if (SemiFunc.EnemyForceLeave(enemy))
		{
			UpdateState(State.Leave);
		}
	}

	/// <summary>
	/// Pauses for NoticeLength, then stalks the held player at StalkSpeed while the gaze charges.
	/// </summary>
	private void StateHold()
	{
		if (stateImpulse)
		{
			stateImpulse = false;
			enemy.NavMeshAgent.ResetPath();
			enemy.NavMeshAgent.Stop(NoticeLength);
			holdLostTimer = 0f;
			gazeTicks = 0;
			gazeSent = false;
			gazeDelay = Mathf.Max(0f, DdPlugin.GazeDelay.Value);
			// Re-holding the same player within 6 s resumes the saved charge. With 2.7 saved and a
			// delay of 2, gazeTicks becomes floor(0.7) + 1 = 1, so the tick already dealt is not
			// repeated.
			if (gazeSavedFor && gazeSavedFor == playerTarget && Time.time - gazeSavedTime < 6f)
			{
				gazeCharge = Mathf.Max(gazeCharge, gazeSaved);
				gazeTicks = ((gazeCharge >= gazeDelay) ? (Mathf.FloorToInt(gazeCharge - gazeDelay) + 1) : 0);
			}
			holdVoiceTimer = Random.Range(3.5f, 5f);
			Say(Voice.Notice, force: true);
		}
		if (!Valid(playerTarget) || heldPlayer != playerTarget)
		{
			Release();
			UpdateState(State.Idle);
			return;
		}
		bool seeing = EyeSight(playerTarget);
		float distance = FlatDistance(playerTarget);
		if (seeing)
		{
			lastSeenPosition = playerTarget.transform.position;
			holdLostTimer = 0f;
		}
		else
		{
			holdLostTimer += Time.deltaTime;
		}
		if (!gazeSent || seeing != gazeSentSeeing)
		{
			SendGaze(seeing);
		}
		// Losing eye sight while a low line still reaches the player switches to crouching. The
		// grace is capped at 1.5 s so he can be stolen back soon after.
		if (!seeing && stateClock > 0.3f && LowSight(playerTarget))
		{
			Release(1.5f);
			StartStoop(playerTarget);
			return;
		}
		if (holdLostTimer > LostSightRelease || distance > DdPlugin.StealRange.Value + 6f)
		{
			Release();
			agentDestination = lastSeenPosition;
			UpdateState(State.Investigate);
			Say(Voice.Lost, force: true);
			return;
		}
		// Damage lands as the charge crosses each whole second past the delay. With a delay of 2,
		// charges of 2.0, 3.0 and 4.0 give ticks 1, 2 and 3.
		if (gazeCharge >= gazeDelay)
		{
			int ticks = Mathf.FloorToInt(gazeCharge - gazeDelay) + 1;
			if (ticks > gazeTicks)
			{
				gazeTicks = ticks;
				Hurt(playerTarget, DdPlugin.GazeDamagePerSecond.Value);
			}
		}
		// After 1.6 s, a body stuck for 0.8 s may lunge from 1.1 m beyond grab range.
		bool blocked = stateClock > 1.6f && enemy.Rigidbody.notMovingTimer > 0.8f;
		if ((distance <= DdPlugin.GrabRange.Value || (blocked && distance <= DdPlugin.GrabRange.Value + 1.1f)) && stateClock > 0.3f)
		{
			UpdateState(State.Attack);
			return;
		}
		FaceTarget(6f);
		if (stateClock >= NoticeLength)
		{
			float stalkSpeed = StalkSpeed;
			enemy.NavMeshAgent.SetDestination(playerTarget.transform.position);
			enemy.NavMeshAgent.OverrideAgent(stalkSpeed, 6f, 0.2f);
			enemy.Rigidbody.OverrideFollowPosition(0.2f, stalkSpeed + 1.5f, -1f);
		}
		holdVoiceTimer -= Time.deltaTime;
		if (holdVoiceTimer <= 0f)
		{
			holdVoiceTimer = Random.Range(4f, 7f);
			Say(Voice.Hold);
		}
	}

	/// <summary>
	/// Claws at AttackHit with 0.9 m of slack over grab range, lets go whether or not it hit, then
	/// searches the last seen spot at AttackLength.
	/// </summary>
	private void StateAttack()
	{
		if (stateImpulse)
		{
			stateImpulse = false;
			actionDone = false;
			enemy.NavMeshAgent.ResetPath();
			enemy.NavMeshAgent.Stop(AttackLength);
			Say(Voice.Attack, force: true);
		}
		if (stateClock < AttackHit)
		{
			FaceTarget(10f);
		}
		if (!actionDone && stateClock >= AttackHit)
		{
			actionDone = true;
			if (Valid(playerTarget) && FlatDistance(playerTarget) <= DdPlugin.GrabRange.Value + 0.9f)
			{
				Hurt(playerTarget, DdPlugin.GrabDamage.Value);
				PlaySfx(Sfx.Hit, playerTarget.PlayerVisionTarget.VisionTransform.position);
				DdPlugin.Debug("[Dordolec] clawed " + playerTarget.playerName);
			}
			if (Valid(playerTarget))
			{
				lastSeenPosition = playerTarget.transform.position;
			}
			Release();
		}
		if (stateClock >= AttackLength)
		{
			agentDestination = lastSeenPosition;
			UpdateState(State.Investigate);
		}
	}

	/// <summary>
	/// Crouches toward a player seen only from low and reaches under him. If eye sight returns and
	/// stealing is allowed, it goes back to Hold.
	/// </summary>
	private void StateStoop()
	{
		if (stateImpulse)
		{
			stateImpulse = false;
			stoopLostTimer = 0f;
			stoopSeeTimer = 0f;
			peekTimer = -1f;
			holdVoiceTimer = Random.Range(1.5f, 3f);
			enemy.Rigidbody.notMovingTimer = 0f;
		}
		if (!Valid(playerTarget))
		{
			UpdateState(State.Idle);
			return;
		}
		float distance = FlatDistance(playerTarget);
		bool seeing = EyeSight(playerTarget);
		stoopSeeTimer = (seeing ? (stoopSeeTimer + Time.deltaTime) : 0f);
		// Needs 0.6 s of continuous eye sight and more than 1.5 s in the stoop, so a brief glimpse
		// does not flip the state.
		if (stoopSeeTimer >= 0.6f && stateClock > 1.5f && CanSteal(playerTarget))
		{
			StartHold(playerTarget);
			return;
		}
		if (seeing || LowSight(playerTarget))
		{
			lastSeenPosition = playerTarget.transform.position;
			stoopLostTimer = 0f;
		}
		else
		{
			stoopLostTimer += Time.deltaTime;
		}
		if (stoopLostTimer > 1.5f || distance > DdPlugin.CloseSenseRange.Value + 3f)
		{
			agentDestination = lastSeenPosition;
			UpdateState(State.Investigate);
			return;
		}
		FaceTarget(5f);
		// Stops within grab range + 0.4. A stoop that is stuck for 0.8 s, or older than 3.5 s, may
		// also stop anywhere inside ReachRange.
		float closeReach = DdPlugin.GrabRange.Value + 0.4f;
		bool stuck = stateClock > 1f && enemy.Rigidbody.notMovingTimer > 0.8f;
		bool longStoop = stateClock > 3.5f;
		if (distance <= closeReach || ((stuck || longStoop) && distance <= ReachRange))
		{
			enemy.NavMeshAgent.ResetPath();
			enemy.NavMeshAgent.Stop(0.2f);
			// A random 1–1.6 s peek comes before each reach, and reachCooldown spaces repeated
			// reaches.
			if (peekTimer < 0f)
			{
				peekTimer = Random.Range(1f, 1.6f);
			}
			peekTimer -= Time.deltaTime;
			if (peekTimer <= 0f && reachCooldown <= 0f)
			{
				UpdateState(State.Reach);
				return;
			}
		}
		else
		{
			// Walks fast beyond 2.8 m and creeps at 0.65 m/s closer in.
			float speed = ((distance > 2.8f) ? (DdPlugin.WalkSpeed.Value * 1.7f) : 0.65f);
			enemy.NavMeshAgent.SetDestination(playerTarget.transform.position);
			enemy.NavMeshAgent.OverrideAgent(speed, 6f, 0.2f);
			enemy.Rigidbody.OverrideFollowPosition(0.2f, speed + 1.5f, -1f);
		}
		holdVoiceTimer -= Time.deltaTime;
		if (holdVoiceTimer <= 0f)
		{
			holdVoiceTimer = Random.Range(4f, 7f);
			Say(Voice.Hold);
		}
	}

	/// <summary>
	/// Claws at ReachHit within ReachRange + 0.3. At the end it goes back to stooping if the player
	/// is still inside CloseSenseRange, otherwise it searches the last seen spot.
	/// </summary>
	private void StateReach()
	{
		if (stateImpulse)
		{
			stateImpulse = false;
			actionDone = false;
			enemy.NavMeshAgent.ResetPath();
			enemy.NavMeshAgent.Stop(ReachLength);
			Say(Voice.Attack, force: true);
		}
		if (stateClock < ReachHit)
		{
			FaceTarget(8f);
		}
		if (!actionDone && stateClock >= ReachHit)
		{
			actionDone = true;
			if (Valid(playerTarget) && FlatDistance(playerTarget) <= ReachRange + 0.3f)
			{
				Hurt(playerTarget, DdPlugin.GrabDamage.Value);
				PlaySfx(Sfx.Hit, playerTarget.transform.position + Vector3.up * 0.4f);
				DdPlugin.Debug("[Dordolec] reached under and clawed " + playerTarget.playerName);
			}
			if (Valid(playerTarget))
			{
				lastSeenPosition = playerTarget.transform.position;
			}
		}
		if (stateClock >= ReachLength)
		{
			reachCooldown = 1.2f;
			if (Valid(playerTarget) && FlatDistance(playerTarget) <= DdPlugin.CloseSenseRange.Value)
			{
				UpdateState(State.Stoop);
				return;
			}
			agentDestination = lastSeenPosition;
			UpdateState(State.Investigate);
		}
	}

	/// <summary>
	/// Heads 30–60 m away from players, or to the point furthest from them. With no point, the
	/// spawned timer is zeroed.
	/// </summary>
	private void StateLeave()
	{
		if (stateImpulse)
		{
			stateImpulse = false;
			LevelPoint point = SemiFunc.LevelPointGetPlayerDistance(transform.position, 30f, 60f, false) ?? SemiFunc.LevelPointGetFurthestFromPlayer(transform.position, 5f);
			if (point)
			{
				agentDestination = point.transform.position;
			}
			else
			{
				enemy.EnemyParent.SpawnedTimerSet(0f);
			}
			stateTimer = 12f;
			SemiFunc.EnemyLeaveStart(enemy);
		}
		enemy.NavMeshAgent.SetDestination(agentDestination);
		enemy.NavMeshAgent.OverrideAgent(DdPlugin.WalkSpeed.Value * 1.4f, 6f, 0.2f);
		SemiFunc.EnemyCartJump(enemy);
		if (enemy.Rigidbody.notMovingTimer > 2f)
		{
			stateTimer -= Time.deltaTime;
		}
		if (stateTimer <= 0f || Vector3.Distance(transform.position, agentDestination) < 1f)
		{
			UpdateState(State.Idle);
		}
	}

	/// <summary>
	/// Idle, Roam, Investigate and Leave are the states where the enemy may pick up a new player.
	/// </summary>
	private bool Calm
	{
		get
		{
			if (currentState != State.Idle && currentState != State.Roam && currentState != State.Investigate)
			{
				return currentState == State.Leave;
			}
			return true;
		}
	}

	/// <summary>
	/// The cheap checks come before the raycasts in EyeSight.
	/// </summary>
	private bool CanSteal(PlayerAvatar p)
	{
		if (stealCooldown <= 0f && Valid(p) && !HeldByOther(p) && FlatDistance(p) <= DdPlugin.StealRange.Value)
		{
			return EyeSight(p);
		}
		return false;
	}

	private void StartStoop(PlayerAvatar p)
	{
		SetTarget(p);
		lastSeenPosition = p.transform.position;
		UpdateState(State.Stoop);
		DdPlugin.Debug("[Dordolec] " + p.playerName + " is hiding; crouching to reach in");
	}

	private void StartHold(PlayerAvatar p)
	{
		SetTarget(p);
		lastSeenPosition = p.transform.position;
		SetHeld(p);
		UpdateState(State.Hold);
		DdPlugin.Debug("[Dordolec] stole " + p.playerName + "'s eyes");
	}

	/// <summary>
	/// Only acts while a player is held. A grace of 1.5 with GraceTime 3 gives a 1.5 s cooldown;
	/// the default -1 uses GraceTime in full.
	/// </summary>
	private void Release(float grace = -1f)
	{
		if (heldPlayer)
		{
			DdPlugin.Debug("[Dordolec] released " + heldPlayer.playerName);
			stealCooldown = ((grace >= 0f) ? Mathf.Min(grace, DdPlugin.GraceTime.Value) : DdPlugin.GraceTime.Value);
			SetHeld(null);
		}
	}

	/// <summary>
	/// The sound plays on every peer; only the host changes state.
	/// </summary>
	public void OnSpawn()
	{
		if (IsHost && SemiFunc.EnemySpawn(enemy))
		{
			UpdateState(State.Spawn);
		}
		spawnSound?.Play(transform.position);
	}

	public void OnDespawn()
	{
		despawnSound?.Play(transform.position);
		if (IsHost)
		{
			Release();
			playerTarget = null;
		}
	}

	/// <summary>
	/// While holding, a sighting of the held player only resets the lost-sight timer. In calm
	/// states it either steals the player or sends the enemy to investigate him.
	/// </summary>
	public void OnVisionTriggered()
	{
		if (!IsHost || enemy.IsStunned())
		{
			return;
		}
		PlayerAvatar seen = enemy.Vision.onVisionTriggeredPlayer;
		if (!Valid(seen))
		{
			return;
		}
		if (currentState == State.Hold)
		{
			if (seen == playerTarget)
			{
				holdLostTimer = 0f;
			}
		}
		else if (Calm)
		{
			if (CanSteal(seen))
			{
				StartHold(seen);
			}
			// Re-aim only when the player has moved more than 1 m, as CloseSense does, so a sighting
			// every 0.2 s does not restart an investigation that has just ended beside a player he
			// may not steal yet.
			else if (currentState != State.Leave && !(Vector3.Distance(agentDestination, seen.transform.position) <= 1f))
			{
				agentDestination = seen.transform.position;
				if (currentState != State.Investigate)
				{
					UpdateState(State.Investigate);
				}
			}
		}
	}

	/// <summary>
	/// Only redirects calm, non-leaving states.
	/// </summary>
	public void OnInvestigate()
	{
		if (IsHost && (currentState == State.Idle || currentState == State.Roam || currentState == State.Investigate))
		{
			agentDestination = enemy.StateInvestigate.onInvestigateTriggeredPosition;
			UpdateState(State.Investigate);
		}
	}

	public void OnGrabbed()
	{
		if (!IsHost || enemy.IsStunned())
		{
			return;
		}
		PlayerAvatar onGrabbedPlayerAvatar = enemy.Rigidbody.onGrabbedPlayerAvatar;
		if (onGrabbedPlayerAvatar && Calm && CanSteal(onGrabbedPlayerAvatar))
		{
			StartHold(onGrabbedPlayerAvatar);
		}
	}

	/// <summary>
	/// Holding or clawing ends with a search of the last seen spot. A calm enemy goes after the
	/// nearest player within 15 m.
	/// </summary>
	public void OnHurt()
	{
		visuals.PlayHurt();
		if (!IsHost)
		{
			return;
		}
		Say(Voice.Hurt);
		if (currentState == State.Hold || currentState == State.Attack)
		{
			Release();
			agentDestination = lastSeenPosition;
			UpdateState(State.Investigate);
		}
		else if (Calm)
		{
			PlayerAvatar nearest = SemiFunc.PlayerGetNearestPlayerAvatarWithinRange(15f, transform.position, false, default(LayerMask));
			if (nearest)
			{
				agentDestination = nearest.transform.position;
				UpdateState(State.Investigate);
			}
		}
	}

	/// <summary>
	/// The effects and voice run on every peer; only the host lets go and despawns.
	/// </summary>
	public void OnDeath()
	{
		GameDirector.instance.CameraShake.ShakeDistance(6f, 3f, 12f, transform.position, 0.5f);
		GameDirector.instance.CameraImpact.ShakeDistance(6f, 3f, 12f, transform.position, 0.12f);
		if (deathEffect && visuals)
		{
			deathEffect.position = visuals.transform.position + Vector3.up * 1.1f;
			deathEffect.rotation = visuals.transform.rotation;
		}
		if (particleSmoke)
		{
			particleSmoke.Play();
		}
		if (particleImpact)
		{
			particleImpact.Play();
		}
		if (particleBits)
		{
			particleBits.Play();
		}
		if (particleDirectionalBits)
		{
			particleDirectionalBits.transform.rotation = Quaternion.LookRotation(-enemy.Health.hurtDirection.normalized);
			particleDirectionalBits.Play();
		}
		deathSound?.Play(transform.position);
		visuals.PlayDeathVoice();
		DdHijack.EndFor(visuals);
		if (IsHost)
		{
			Release();
			enemy.EnemyParent.Despawn();
		}
	}

	/// <summary>
	/// False for destroyed, disabled or dead players.
	/// </summary>
	private static bool Valid(PlayerAvatar p)
	{
		if (p && !p.isDisabled)
		{
			return !p.deadSet;
		}
		return false;
	}

	/// <summary>
	/// Horizontal distance from the enemy body, with height ignored.
	/// </summary>
	private float FlatDistance(PlayerAvatar p)
	{
		Vector3 offset = p.transform.position - enemy.Rigidbody.transform.position;
		offset.y = 0f;
		return offset.magnitude;
	}

	/// <summary>
	/// Zero or negative damage does nothing.
	/// </summary>
	private void Hurt(PlayerAvatar p, int damage)
	{
		if (damage > 0 && p && p.playerHealth)
		{
			p.playerHealth.HurtOther(damage, Vector3.zero, false, EnemyIndex, false);
		}
	}

	private bool EyeSight(PlayerAvatar p)
	{
		Sight(p);
		return eyeCached;
	}

	private bool LowSight(PlayerAvatar p)
	{
		Sight(p);
		return lowCached;
	}

	/// <summary>
	/// Keeps one cache entry, so asking about a different player always recomputes it. Low sight is
	/// tested only within CloseSenseRange, from a low point to the player's head or to 0.3 m above
	/// his feet.
	/// </summary>
	private void Sight(PlayerAvatar p)
	{
		if (p == losFor && Time.time - losTimer < 0.1f)
		{
			return;
		}
		losFor = p;
		losTimer = Time.time;
		eyeCached = lowCached = false;
		if (!Valid(p))
		{
			return;
		}
		Vector3 eye = (visuals ? visuals.EyePosition : enemy.Vision.VisionTransform.position);
		Vector3 target = p.PlayerVisionTarget.VisionTransform.position;
		eyeCached = Clear(eye, target);
		if (FlatDistance(p) <= DdPlugin.CloseSenseRange.Value)
		{
			Vector3 from = (visuals ? visuals.LowPosition : (enemy.Rigidbody.transform.position + Vector3.up * -0.16f + transform.forward * 0.25f));
			Vector3 feet = p.transform.position + Vector3.up * 0.3f;
			lowCached = Clear(from, target) || Clear(from, feet);
		}
	}

	/// <summary>
	/// A ray counts as clear if every hit belongs to this enemy or to a player.
	/// </summary>
	private bool Clear(Vector3 from, Vector3 to)
	{
		Vector3 direction = to - from;
		RaycastHit[] hits = Physics.RaycastAll(from, direction, direction.magnitude, SemiFunc.LayerMaskGetVisionObstruct(), QueryTriggerInteraction.Ignore);
		foreach (RaycastHit hit in hits)
		{
			if (!hit.transform.IsChildOf(enemy.EnemyParent.transform) && !hit.transform.CompareTag("Player") && !hit.transform.GetComponentInParent<PlayerTumble>() && !hit.transform.GetComponentInParent<PlayerAvatar>())
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Every 0.25 s it picks the nearest valid player within range and 2.5 m of height who is seen
	/// by eye or from low down. The search range shrinks to each hit, so the last kept is the
	/// nearest. Eye sight either steals him or leads to an investigation; low sight alone starts a
	/// stoop, except while leaving.
	/// </summary>
	private void CloseSense()
	{
		senseTimer -= Time.deltaTime;
		if (!(senseTimer > 0f) && !enemy.IsStunned())
		{
			senseTimer = 0.25f;
			PlayerAvatar nearest = null;
			bool seeing = false;
			float range = DdPlugin.CloseSenseRange.Value;
			foreach (PlayerAvatar item in SemiFunc.PlayerGetList())
			{
				if (!Valid(item) || HeldByOther(item))
				{
					continue;
				}
				float distance = FlatDistance(item);
				if (!(distance > range) && Mathf.Abs(item.transform.position.y - enemy.Rigidbody.transform.position.y) <= 2.5f)
				{
					bool eye = EyeSight(item);
					if (eye || LowSight(item))
					{
						nearest = item;
						seeing = eye;
						range = distance;
					}
				}
			}
			if (!nearest)
			{
				return;
			}
			if (seeing && CanSteal(nearest))
			{
				StartHold(nearest);
			}
			else
			{
				if (currentState == State.Leave)
				{
					return;
				}
				if (seeing)
				{
					// Re-aims only when the player has moved more than 1 m, so repeated senses do
					// not restart the investigation.
					if (!(Vector3.Distance(agentDestination, nearest.transform.position) <= 1f))
					{
						agentDestination = nearest.transform.position;
						if (currentState != State.Investigate)
						{
							UpdateState(State.Investigate);
						}
					}
				}
				else
				{
					StartStoop(nearest);
				}
			}
		}
	}

	private void FaceVelocity()
	{
		Vector3 agentVelocity = enemy.NavMeshAgent.AgentVelocity;
		agentVelocity.y = 0f;
		if (agentVelocity.magnitude > 0.05f)
		{
			transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(agentVelocity.normalized), 4f * Time.deltaTime);
		}
	}

	private void FaceTarget(float speed)
	{
		if (playerTarget)
		{
			Vector3 direction = playerTarget.transform.position - enemy.Rigidbody.transform.position;
			direction.y = 0f;
			if (direction.sqrMagnitude > 0.01f)
			{
				transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(direction.normalized), speed * Time.deltaTime);
			}
		}
	}

	private void Chatter()
	{
		chatterTimer -= Time.deltaTime;
		if (!(chatterTimer > 0f))
		{
			chatterTimer = Random.Range(14f, 26f);
			if (SemiFunc.PlayerGetNearestPlayerAvatarWithinRange(20f, transform.position, false, default(LayerMask)))
			{
				Say(Voice.Idle);
			}
		}
	}

	/// <summary>
	/// Does nothing off the host or for the current state. The charge is saved before leaving Hold
	/// because the RPC zeroes it.
	/// </summary>
	private void UpdateState(State s)
	{
		if (IsHost && s != currentState)
		{
			if (currentState == State.Hold && playerTarget)
			{
				gazeSaved = gazeCharge;
				gazeSavedFor = playerTarget;
				gazeSavedTime = Time.time;
			}
			DdPlugin.Debug($"[Dordolec] {currentState} -> {s}");
			if (SemiFunc.IsMultiplayer())
			{
				photonView.RPC("UpdateStateRPC", RpcTarget.All, new object[1] { (int)s });
			}
			else
			{
				UpdateStateRPC((int)s, default(PhotonMessageInfo));
			}
		}
	}

	/// <summary>
	/// Sent to others only, because the host has already set the field; -1 means no target.
	/// </summary>
	private void SetTarget(PlayerAvatar p)
	{
		playerTarget = p;
		if (SemiFunc.IsMultiplayer())
		{
			photonView.RPC("UpdateTargetRPC", RpcTarget.Others, new object[1] { p ? p.photonView.ViewID : -1 });
		}
	}

	/// <summary>
	/// Sent to everyone, including the host, because HoldRPC also starts or ends the hijack
	/// locally.
	/// </summary>
	private void SetHeld(PlayerAvatar p)
	{
		int viewID = p ? p.photonView.ViewID : -1;
		if (SemiFunc.IsMultiplayer())
		{
			photonView.RPC("HoldRPC", RpcTarget.All, new object[1] { viewID });
		}
		else
		{
			HoldRPC(viewID, default(PhotonMessageInfo));
		}
	}

	/// <summary>
	/// Forced lines ignore the cooldown but still restart it, at the clip length + 1 s or at least
	/// 3 s. A group with no clips plays nothing.
	/// </summary>
	private void Say(Voice group, bool force = false)
	{
		if (!force && voiceCooldown > 0f)
		{
			return;
		}
		int count = DdVoice.Count(group);
		if (count != 0)
		{
			int index = Random.Range(0, count);
			voiceCooldown = Mathf.Max(3f, DdVoice.Duration(group, index) + 1f);
			if (SemiFunc.IsMultiplayer())
			{
				photonView.RPC("VoiceRPC", RpcTarget.All, new object[2] { (int)group, index });
			}
			else
			{
				VoiceRPC((int)group, index, default(PhotonMessageInfo));
			}
		}
	}

	/// <summary>
	/// Records what was sent so StateHold can resend only on change. The configured delay is
	/// clamped to zero or above.
	/// </summary>
	private void SendGaze(bool seeing)
	{
		gazeSent = true;
		gazeSentSeeing = seeing;
		if (SemiFunc.IsMultiplayer())
		{
			photonView.RPC("GazeRPC", RpcTarget.All, new object[3] { seeing, gazeCharge, Mathf.Max(0f, DdPlugin.GazeDelay.Value) });
		}
		else
		{
			GazeRPC(seeing, gazeCharge, Mathf.Max(0f, DdPlugin.GazeDelay.Value), default(PhotonMessageInfo));
		}
	}

	private void PlaySfx(Sfx sfx, Vector3 pos)
	{
		if (SemiFunc.IsMultiplayer())
		{
			photonView.RPC("SfxRPC", RpcTarget.All, new object[2] { (int)sfx, pos });
		}
		else
		{
			SfxRPC((int)sfx, pos, default(PhotonMessageInfo));
		}
	}

	/// <summary>
	/// A negative id, or one matching no player, returns null.
	/// </summary>
	private static PlayerAvatar FindPlayer(int viewID)
	{
		if (viewID < 0)
		{
			return null;
		}
		foreach (PlayerAvatar item in SemiFunc.PlayerGetList())
		{
			if (item && item.photonView && item.photonView.ViewID == viewID)
			{
				return item;
			}
		}
		return null;
	}

	/// <summary>
	/// Each peer starts the new state from a clean clock, timer and gaze, and re-runs its entry
	/// block on the next host tick.
	/// </summary>
	[PunRPC]
	private void UpdateStateRPC(int s, PhotonMessageInfo info = default(PhotonMessageInfo))
	{
		if (SemiFunc.MasterOnlyRPC(info))
		{
			currentState = (State)s;
			stateImpulse = true;
			stateClock = 0f;
			stateTimer = 0f;
			gazeCharge = 0f;
			gazeSeeing = false;
			visuals.OnStateChanged(currentState);
		}
	}

	/// <summary>
	/// Clients keep the larger charge, so a late packet cannot move a local gauge back. The host
	/// keeps its own charge.
	/// </summary>
	[PunRPC]
	private void GazeRPC(bool seeing, float charge, float delay, PhotonMessageInfo info = default(PhotonMessageInfo))
	{
		if (SemiFunc.MasterOnlyRPC(info))
		{
			gazeSeeing = seeing;
			gazeDelay = delay;
			if (!IsHost)
			{
				gazeCharge = Mathf.Max(gazeCharge, charge);
			}
		}
	}

	[PunRPC]
	private void UpdateTargetRPC(int viewID, PhotonMessageInfo info = default(PhotonMessageInfo))
	{
		if (SemiFunc.MasterOnlyRPC(info))
		{
			playerTarget = FindPlayer(viewID);
		}
	}

	/// <summary>
	/// Holding also retargets the player. Only the held player's own client starts the hijack;
	/// every other peer ends it for these visuals.
	/// </summary>
	[PunRPC]
	private void HoldRPC(int viewID, PhotonMessageInfo info = default(PhotonMessageInfo))
	{
		if (!SemiFunc.MasterOnlyRPC(info))
		{
			return;
		}
		heldPlayer = FindPlayer(viewID);
		if (heldPlayer)
		{
			playerTarget = heldPlayer;
		}
		if (heldPlayer && heldPlayer.isLocal)
		{
			DdHijack.Begin(visuals);
		}
		else
		{
			DdHijack.EndFor(visuals);
		}
	}

	[PunRPC]
	private void VoiceRPC(int group, int index, PhotonMessageInfo info = default(PhotonMessageInfo))
	{
		if (SemiFunc.MasterOnlyRPC(info))
		{
			visuals.PlayVoiceLocal((Voice)group, index);
		}
	}

	/// <summary>
	/// The sound and camera shake play at the given position on every peer.
	/// </summary>
	[PunRPC]
	private void SfxRPC(int sfx, Vector3 pos, PhotonMessageInfo info = default(PhotonMessageInfo))
	{
		if (!SemiFunc.MasterOnlyRPC(info))
		{
			return;
		}
		if ((Sfx)sfx == Sfx.Hit)
		{
			hitSound?.Play(pos);
			GameDirector.instance.CameraShake.ShakeDistance(5f, 2f, 8f, pos, 0.3f);
			GameDirector.instance.CameraImpact.ShakeDistance(5f, 2f, 8f, pos, 0.15f);
		}
	}
}
