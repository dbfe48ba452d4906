/*
 * Data types for requesting and receiving abacus sequences, including a multiplication variant.
 */
using System;
using UnityEngine;

[Serializable]
public class SequenceRequest
{
    public Topic topic;

    public int digits;

    public int count;

    public GameType type;

    public bool random;

    public string optype = string.Empty;

    public string opnum = string.Empty;
}

[Serializable]
public class SequenceResponse
{
    public string[] sequence;

    /// <summary>
    /// Unlike the fields, this is a property whose setter is internal, so only this assembly can
    /// assign it.
    /// </summary>
    public Api.Types.GameSequence questSequence { get; internal set; }

    public string start_time = string.Empty;
}

[Serializable]
public class SequenceMultiplyResponse
{
    public int abacus;

    public int factor;

    public Api.Types.GameSequence questSequence { get; internal set; }
}

[Serializable]
public class Topic
{
    /// <summary>
    /// Wraps the topic ids in an object, so a topic is passed as an object rather than a bare
    /// array.
    /// </summary>
    public int[] data;
}
