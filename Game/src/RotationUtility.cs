using UnityEngine;

/// <summary>Angle arithmetic in degrees.</summary>
public static class RotationUtility
{
    /// <summary>The angle brought into [0, 360).</summary>
    public static float ClampAngle(float angle)
    {
        angle %= 360f;
        if (angle < 0f)
        {
            angle += 360f;
        }
        // -0.00001 % 360 + 360 rounds to 360 in floats.
        return angle >= 360f ? 0f : angle;
    }

    /// <summary>The multiple of <paramref name="step"/> nearest to the angle, e.g. 130 with step 60 gives 120.</summary>
    public static float RoundAngle(float angle, float step)
    {
        return Mathf.Round(angle / step) * step;
    }

    /// <summary>The signed shortest turn from <paramref name="from"/> to <paramref name="to"/>, in [-180, 180).</summary>
    public static float AngleDifference(float from, float to)
    {
        return ClampAngle(to - from + 180f) - 180f;
    }
}
