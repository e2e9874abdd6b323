using UnityEngine;

namespace Dordolec;

/// <summary>
/// The groups of his voice lines. The numbers travel in VoiceRPC, so every machine must agree on
/// the order.
/// </summary>
internal enum Voice
{
    Idle,
    Notice,
    Hold,
    Lost,
    Attack,
    Hurt,
    Stun,
    Death
}

/// <summary>
/// His lines are the bundle's clips named dd_vo_GROUP_N, N counted from 1 without gaps, so a group
/// with no clips counts 0 and stays silent.
/// </summary>
internal static class DdVoice
{
    internal static int Count(Voice group)
    {
        int n = 0;
        while (Clip(group, n))
        {
            n++;
        }

        return n;
    }

    internal static float Duration(Voice group, int index)
    {
        var clip = Clip(group, index);
        return clip ? clip.length : 0f;
    }

    internal static AudioClip Clip(Voice group, int index)
    {
        DdFactory.Clips.TryGetValue("dd_vo_" + group.ToString().ToLowerInvariant() + "_" + (index + 1), out var clip);
        return clip;
    }
}
