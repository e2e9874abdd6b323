/*
 * Moves the game's main camera into an enemy's eye while that enemy holds the local player, and
 * puts it back afterwards. Begin creates a holder object carrying this component and stores it in
 * the static active field. Init records the camera's parent, local pose and the scene fog, then
 * parents the camera under the holder and starts the audio. Each LateUpdate aims the holder from
 * the eye at the player, slows the player and forces fog, while OnGUI tints the screen. End
 * restores the camera and fog exactly once; it is reached through EndFor, ForceEnd, a failed
 * LateUpdate check or OnDestroy.
 */
namespace Dordolec;

/// <summary>
/// An order of 32000 makes this LateUpdate run after scripts with lower orders, so the camera pose
/// it writes is the one kept for the frame.
/// </summary>
[UnityEngine.DefaultExecutionOrder(32000)]
internal class DdHijack : UnityEngine.MonoBehaviour
{
    private static readonly UnityEngine.Color FogColor = new(0.34f, 0.36f, 0.40f);

    /// <summary>
    /// The single current hijack. Unity's bool test also treats a destroyed component as absent, so
    /// a new hijack can start after the old holder is gone.
    /// </summary>
    private static DdHijack active;

    private DdVisuals source;
    private UnityEngine.Camera cam;
    private UnityEngine.Transform prevParent;
    private UnityEngine.Vector3 prevLocalPos;
    private UnityEngine.Quaternion prevLocalRot;
    /// <summary>
    /// Set as End starts, so End, LateUpdate and OnGUI do nothing afterwards.
    /// </summary>
    private bool restored;
    /// <summary>
    /// Stays false until the first LateUpdate, so the first frame snaps to the wanted rotation
    /// instead of slerping from identity.
    /// </summary>
    private bool lookInit;
    private UnityEngine.Quaternion look;
    /// <summary>
    /// Seconds since the hijack began; it drives the sway, the black flash and the drone fade-in.
    /// </summary>
    private float t;

    /// <summary>
    /// The fog settings captured in Init and written back in End.
    /// </summary>
    private bool fogWas;
    private UnityEngine.FogMode fogModeWas;
    private UnityEngine.Color fogColorWas;
    private float fogStartWas;
    private float fogEndWas;

    private UnityEngine.AudioSource drone;
    private UnityEngine.AudioSource sting;

    private static UnityEngine.Texture2D white;

    internal static bool IsActiveFor(DdVisuals v)
    {
        return active && active.source == v;
    }

    /// <summary>
    /// A null or destroyed source is ignored, and the same source twice is a no-op. A different
    /// source first ends the current hijack, so at most one exists at a time.
    /// </summary>
    internal static void Begin(DdVisuals v)
    {
        if (!v)
        {
            return;
        }

        if (active)
        {
            if (active.source == v)
            {
                return;
            }

            active.End();
        }

        var director = GameDirector.instance;
        var player = PlayerAvatar.instance;
        if (!director || !director.MainCamera || !player || player.deadSet || player.isDisabled ||
            SpectateCamera.instance)
        {
            return;
        }

        // The holder joins the camera's scene, or DontDestroyOnLoad if the camera lives there, so
        // both stay loaded together.
        var holder = new UnityEngine.GameObject("Dordolec Stolen Eyes");
        var scene = director.MainCamera.gameObject.scene;
        if (scene.name == "DontDestroyOnLoad")
        {
            UnityEngine.Object.DontDestroyOnLoad(holder);
        }
        else if (scene.IsValid() && scene != holder.scene)
        {
            UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(holder, scene);
        }

        active = holder.AddComponent<DdHijack>();
        active.Init(v, director.MainCamera);
    }

    internal static void EndFor(DdVisuals v)
    {
        if (active && active.source == v)
        {
            active.End();
        }
    }

    internal static void ForceEnd()
    {
        if (active)
        {
            active.End();
        }
    }

    /// <summary>
    /// Must run right after AddComponent and before the first LateUpdate, because End restores from
    /// the pose captured here.
    /// </summary>
    private void Init(DdVisuals v, UnityEngine.Camera camera)
    {
        source = v;
        cam = camera;
        prevParent = cam.transform.parent;
        prevLocalPos = cam.transform.localPosition;
        prevLocalRot = cam.transform.localRotation;

        transform.SetPositionAndRotation(v.EyePosition, cam.transform.rotation);
        // Passing worldPositionStays false and then zeroing the local pose puts the camera exactly
        // at the holder.
        cam.transform.SetParent(transform, false);
        cam.transform.localPosition = UnityEngine.Vector3.zero;
        cam.transform.localRotation = UnityEngine.Quaternion.identity;
        NotifyCameraMoved();

        fogWas = UnityEngine.RenderSettings.fog;
        fogModeWas = UnityEngine.RenderSettings.fogMode;
        fogColorWas = UnityEngine.RenderSettings.fogColor;
        fogStartWas = UnityEngine.RenderSettings.fogStartDistance;
        fogEndWas = UnityEngine.RenderSettings.fogEndDistance;

        var group = v.MixerGroup;
        drone = gameObject.AddComponent<UnityEngine.AudioSource>();
        drone.outputAudioMixerGroup = group;
        drone.clip = DdFactory.Clip("dd_hold_loop");
        drone.loop = true;
        drone.spatialBlend = 0f;
        // The drone starts silent and LateUpdate ramps it up.
        drone.volume = 0f;
        if (drone.clip)
        {
            drone.Play();
        }

        sting = gameObject.AddComponent<UnityEngine.AudioSource>();
        sting.outputAudioMixerGroup = group;
        sting.spatialBlend = 0f;
        var clip = DdFactory.Clip("dd_hijack");
        if (clip)
        {
            sting.PlayOneShot(clip, 0.5f);
        }

        DdPlugin.Debug("[Dordolec] your eyes were stolen");
    }

    private void LateUpdate()
    {
        if (restored)
        {
            return;
        }

        var player = PlayerAvatar.instance;
        // Any of these ends the hijack, including other code reparenting the camera away from the
        // holder.
        if (!source || !source.isActiveAndEnabled || !cam || !player || player.deadSet || player.isDisabled ||
            SpectateCamera.instance || cam.transform.parent != transform)
        {
            End();
            return;
        }

        var dt = UnityEngine.Time.deltaTime;
        t += dt;

        // Look at the held player from his eye.
        var target = player.PlayerVisionTarget.VisionTransform.position -
                     UnityEngine.Vector3.up * 0.3f;
        var origin = source.EyePosition;
        var toTarget = target - origin;
        // When the target is within 0.1 m of the eye (squared 0.01), the direction would be
        // degenerate, so the eye's own forward is used.
        if (toTarget.sqrMagnitude < 0.01f)
        {
            toTarget = source.EyeForward;
        }

        // Adds a roll sway of up to ±7 degrees with a period of 2π/0.9, about 7 seconds.
        var want = UnityEngine.Quaternion.LookRotation(toTarget.normalized, UnityEngine.Vector3.up) *
                   UnityEngine.Quaternion.Euler(0f, 0f,
                       7f * UnityEngine.Mathf.Sin(t * 0.9f));
        // Slerp by 6·dt: at 60 fps this closes about a tenth of the remaining angle each frame.
        look = lookInit ? UnityEngine.Quaternion.Slerp(look, want, 6f * dt) : want;
        lookInit = true;

        // The holder sits 0.14 m ahead of the eye along the look direction.
        transform.SetPositionAndRotation(origin + look * UnityEngine.Vector3.forward * 0.14f,
            look);
        // The local pose is re-zeroed every frame, so changes from other scripts do not survive.
        cam.transform.localPosition = UnityEngine.Vector3.zero;
        cam.transform.localRotation = UnityEngine.Quaternion.identity;

        if (PlayerController.instance)
        {
            PlayerController.instance.OverrideSpeed(DdPlugin.SlowMultiplier.Value, 0.25f);
        }

        if (player.playerAvatarVisuals)
        {
            player.playerAvatarVisuals.ShowSelfOverride(0.25f);
        }

        // Each Lerp has t = 1 and so returns its second argument. Fog is therefore FogColor, from
        // 1 m to maxEnd. For example, FogDistance 11 with scene fog ending at 8 gives 8; with
        // scene fog off it gives 11.
        var maxStart = 1f;
        var maxEnd = UnityEngine.Mathf.Min(DdPlugin.FogDistance.Value,
            fogWas ? fogEndWas : 999f);
        UnityEngine.RenderSettings.fog = true;
        UnityEngine.RenderSettings.fogMode = UnityEngine.FogMode.Linear;
        UnityEngine.RenderSettings.fogColor =
            UnityEngine.Color.Lerp(fogWas ? fogColorWas : FogColor, FogColor, 1f);
        UnityEngine.RenderSettings.fogStartDistance =
            UnityEngine.Mathf.Lerp(fogWas ? fogStartWas : 30f, maxStart, 1f);
        UnityEngine.RenderSettings.fogEndDistance =
            UnityEngine.Mathf.Lerp(fogWas ? fogEndWas : 80f, maxEnd, 1f);

        if (drone)
        {
            // The volume rises linearly to 0.2 over 1.2 s; at t = 0.6 it is 0.1.
            drone.volume = UnityEngine.Mathf.Clamp01(t / 1.2f) * 0.2f;
        }
    }

    private void OnGUI()
    {
        // Drawing only in Repaint events skips layout and input passes, so the overlays are drawn
        // once per frame.
        if (restored || UnityEngine.Event.current.type != UnityEngine.EventType.Repaint)
        {
            return;
        }

        EnsureTextures();
        var full = new UnityEngine.Rect(0, 0, UnityEngine.Screen.width, UnityEngine.Screen.height);
        var oldColor = UnityEngine.GUI.color;

        // A constant light dust over the view.
        UnityEngine.GUI.color = new UnityEngine.Color(0.50f, 0.56f, 0.66f, 0.14f);
        UnityEngine.GUI.DrawTexture(full, white);

        // A black overlay fades from opaque to clear over 0.35 s; at t = 0.175 its alpha is 0.5.
        var flash = 1f - UnityEngine.Mathf.Clamp01(t / 0.35f);
        if (flash > 0f)
        {
            UnityEngine.GUI.color = new UnityEngine.Color(0f, 0f, 0f, flash);
            UnityEngine.GUI.DrawTexture(full, white);
        }

        // GUI.color is restored so later GUI drawing is not tinted.
        UnityEngine.GUI.color = oldColor;
    }

    internal static bool Active => active;

    /// <summary>
    /// Tells the game the camera jumped: through the player's local camera if there is one,
    /// otherwise through the revision impulse. Exceptions are logged and swallowed so Init and End
    /// still finish.
    /// </summary>
    private static void NotifyCameraMoved()
    {
        try
        {
            var player = PlayerAvatar.instance;
            if (player && player.localCamera)
            {
                player.localCamera.Teleported();
            }
            else
            {
                SemiFunc.PlayerCameraRevisionImpulse();
            }

            SemiFunc.PlayerCameraVisibilityRefresh();
        }
        catch (System.Exception e)
        {
            DdPlugin.Debug("[Dordolec] camera notify failed: " + e.Message);
        }
    }

    /// <summary>
    /// Creates the shared white texture ahead of the first OnGUI.
    /// </summary>
    internal static void Prewarm()
    {
        BuildTextures();
    }

    private static void EnsureTextures()
    {
        BuildTextures();
    }

    /// <summary>
    /// Builds the texture only when it is missing or destroyed, so repeated calls are cheap.
    /// </summary>
    private static void BuildTextures()
    {
        if (!white)
        {
            white = new UnityEngine.Texture2D(2, 2) { name = "DdWhite" };
            white.SetPixels(
            [
                UnityEngine.Color.white, UnityEngine.Color.white,
                UnityEngine.Color.white, UnityEngine.Color.white
            ]);
            white.Apply();
        }
    }

    /// <summary>
    /// unloading is true only from OnDestroy. In that case the release sound and the Destroy call
    /// are skipped, since the object is already going away.
    /// </summary>
    private void End(bool unloading = false)
    {
        if (restored)
        {
            return;
        }

        restored = true;
        // Clears the static only if it still points here, so a newer hijack is never erased.
        if (active == this)
        {
            active = null;
        }

        if (cam && cam.transform.parent == transform)
        {
            // Unity's != treats a destroyed parent as null, so the camera falls back to
            // MainCameraParent.
            var home = prevParent != null
                ? prevParent
                : GameDirector.instance
                    ? GameDirector.instance.MainCameraParent
                    : null;
            cam.transform.SetParent(home, false);
            cam.transform.localPosition = prevLocalPos;
            cam.transform.localRotation = prevLocalRot;
            NotifyCameraMoved();
        }

        UnityEngine.RenderSettings.fog = fogWas;
        UnityEngine.RenderSettings.fogMode = fogModeWas;
        UnityEngine.RenderSettings.fogColor = fogColorWas;
        UnityEngine.RenderSettings.fogStartDistance = fogStartWas;
        UnityEngine.RenderSettings.fogEndDistance = fogEndWas;
        var player = PlayerAvatar.instance;
        if (player && player.playerAvatarVisuals)
        {
            // Passes 0 in place of the 0.25 that LateUpdate sent each frame.
            player.playerAvatarVisuals.ShowSelfOverride(0f);
        }

        var release = DdFactory.Clip("dd_release");
        if (release && drone && !unloading)
        {
            // The release sound gets its own object because the holder is destroyed just below.
            // That object is removed 0.2 s after the clip ends.
            var voice = new UnityEngine.GameObject("Dordolec Release");
            if (gameObject.scene.name == "DontDestroyOnLoad")
            {
                UnityEngine.Object.DontDestroyOnLoad(voice);
            }

            var src = voice.AddComponent<UnityEngine.AudioSource>();
            src.outputAudioMixerGroup = drone.outputAudioMixerGroup;
            src.spatialBlend = 0f;
            src.PlayOneShot(release, 0.45f);
            UnityEngine.Object.Destroy(voice, release.length + 0.2f);
        }

        DdPlugin.Debug("[Dordolec] your eyes were given back");
        if (!unloading)
        {
            UnityEngine.Object.Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        // When the holder is destroyed without End having run, for instance by a scene unload,
        // this still restores the camera and fog.
        if (!restored)
        {
            End(true);
        }
    }
}
