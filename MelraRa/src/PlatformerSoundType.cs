/// <summary>
/// Sound channel of AudioManager. Each name is the name of its child AudioSource, and 0 is the
/// music channel.
/// </summary>
public enum PlatformerSoundType
{
    Music = 0,
    BeadCollect,
    OtherSounds,
    EnemySounds
}
