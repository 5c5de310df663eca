using LanvoRix;

/// <summary>
/// The game's audio manager: music and sound effects as AudioManager plays them.
/// </summary>
public sealed class CIGAudioManager : AudioManager<CIGAudioManager>
{
}
