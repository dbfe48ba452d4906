/*
 * Maps topic codes to float coefficients; GetCoefficient returns the listed value, such as 1.2 for
 * "FB9", or 1 for unlisted topics.
 */
using System.Collections.Generic;

public static class GameTopicCoefficients
{
    public static readonly Dictionary<string, float> Coefficients = new Dictionary<string, float>
    {
        { "FB9", 1.2f },
    };

    public static float GetCoefficient(string topic)
    {
        return Coefficients.TryGetValue(topic, out var coefficient) ? coefficient : 1f;
    }
}
