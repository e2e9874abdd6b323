using UnityEngine;

namespace Dordolec;

/// <summary>
/// The body has no legs to climb with, so while he walks a step that is no higher than stepHeight
/// lifts him onto it.
/// </summary>
internal static class StairAssist
{
    // How far ahead of his feet, along his move, the ground is probed.
    private const float LookAhead = 0.45f;

    internal static void FixedTick(Enemy enemy, float pivotHeight, float stepHeight)
    {
        var rigidbody = enemy.Rigidbody;
        var body = rigidbody ? rigidbody.rb : null;
        var move = enemy.NavMeshAgent.AgentVelocity;
        move.y = 0f;
        if (!body || body.isKinematic || move.sqrMagnitude < 0.01f)
        {
            return;
        }

        // Both rays start stepHeight above his feet, so anything taller than a step is not seen
        // as ground.
        var mask = LayerMask.GetMask("Default");
        var probe = body.position + Vector3.up * (stepHeight - pivotHeight);
        if (!Physics.Raycast(probe, Vector3.down, out var here, stepHeight + 1f, mask, QueryTriggerInteraction.Ignore) ||
            !Physics.Raycast(probe + move.normalized * LookAhead, Vector3.down, out var ahead, stepHeight + 1f, mask,
                QueryTriggerInteraction.Ignore))
        {
            return;
        }

        var rise = ahead.point.y - here.point.y;
        var gap = ahead.point.y + pivotHeight - body.position.y;
        if (rise <= 0.01f || rise > stepHeight || gap <= 0f)
        {
            return;
        }

        // The same lift as SelfRight: upward speed 6 × the gap, capped at 4.
        var v = body.linearVelocity;
        body.linearVelocity = new Vector3(v.x, Mathf.Max(v.y, Mathf.Min(gap * 6f, 4f)), v.z);
    }
}
