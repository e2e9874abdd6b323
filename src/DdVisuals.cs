using System.Linq;
using UnityEngine;

namespace Dordolec;

/// <summary>
/// His model, eye and voice on [VISUALS]. It stands in for the Hunter's ParentConstraint, which
/// DdFactory removes: the visuals follow the body and face where the AI faces, so his eye, his
/// sight and the stolen view move with him.
/// </summary>
public class DdVisuals : MonoBehaviour
{
    private const float FlashTime = 0.25f;

    public Transform followTarget;
    public Enemy enemy;
    public DdAI ai;
    public MeshRenderer flashProxy;
    public Sound tearSound;
    public Sound creakSound;

    private Transform eye;
    private AudioSource voice;
    private Renderer[] model;
    private Material[] flashMaterials;
    private DdAI.State state;
    private bool torn;
    private bool hidden;
    private float flash;

    internal Vector3 EyePosition => eye.position;

    internal Vector3 EyeForward => eye.forward;

    /// <summary>The low view point under cover: 0.16 below the body's pivot, 0.25 forward.</summary>
    internal Vector3 LowPosition =>
        enemy.Rigidbody.transform.position + Vector3.up * -0.16f + ai.transform.forward * 0.25f;

    internal UnityEngine.Audio.AudioMixerGroup MixerGroup => voice ? voice.outputAudioMixerGroup : null;

    private void Awake()
    {
        eye = transform.Find("Vision Transform");
        var source = transform.Find("Audio Source");
        voice = source ? source.GetComponent<AudioSource>() : null;
        model = transform.Find("Dd").GetComponentsInChildren<Renderer>(true);
        // The renderers' own copies, so a hurt flash shows on this Dordolec alone.
        flashMaterials = model.SelectMany(r => r.materials).Where(m => m && m.HasProperty("_ColorOverlayAmount")).ToArray();
        DdHijack.Prewarm();
    }

    private void LateUpdate()
    {
        transform.SetPositionAndRotation(followTarget.position, ai.transform.rotation);

        if (!torn && ((state == DdAI.State.Attack && ai.StateClock >= DdAI.AttackTear) ||
                      (state == DdAI.State.Reach && ai.StateClock >= DdAI.ReachTear)))
        {
            torn = true;
            tearSound?.Play(eye.position);
        }

        if (flash > 0f)
        {
            flash = Mathf.Max(0f, flash - Time.deltaTime);
            SetFlash(flash / FlashTime);
        }

        // The stolen view sits inside his head, so his own model would block it.
        var hide = DdHijack.IsActiveFor(this);
        if (hide != hidden)
        {
            hidden = hide;
            foreach (var r in model)
            {
                r.enabled = !hide;
            }
        }
    }

    internal void OnStateChanged(DdAI.State s)
    {
        state = s;
        torn = false;
        if (s == DdAI.State.Stoop)
        {
            creakSound?.Play(transform.position);
        }
    }

    internal void PlayHurt()
    {
        flash = FlashTime;
        SetFlash(1f);
    }

    private void SetFlash(float amount)
    {
        foreach (var m in flashMaterials)
        {
            m.SetFloat("_ColorOverlayAmount", amount);
        }
    }

    internal void PlayVoiceLocal(Voice group, int index)
    {
        var clip = DdVoice.Clip(group, index);
        if (!clip || !voice)
        {
            return;
        }

        voice.PlayOneShot(clip, DdPlugin.VoiceVolume.Value);
        DdPlugin.Debug("[Dordolec] says " + clip.name);
    }

    internal void PlayDeathVoice()
    {
        var count = DdVoice.Count(Voice.Death);
        if (count > 0)
        {
            // Not through his voice source: he despawns in the same call, and a source switched
            // off with him is cut off at once. A Sound plays from an object of its own.
            var clip = DdVoice.Clip(Voice.Death, Random.Range(0, count));
            DdFactory.MakeSound(clip.name, DdPlugin.VoiceVolume.Value, 0f).Play(eye.position);
            DdPlugin.Debug("[Dordolec] says " + clip.name);
        }
    }
}
