/*
 * Puts the audio manager on its own GameObject and checks, through the AudioSource's isPlaying and
 * recorded one-shots, that music and clips sound only while their setting is on and sound is not
 * muted.
 */
using UnityEngine;
using Xunit;

public class AudioManagerTests : SceneTest
{
    private readonly CIGAudioManager _manager;
    private readonly AudioSource _source;

    public AudioManagerTests()
    {
        _manager = new GameObject("audio").AddComponent<CIGAudioManager>();
        _source = _manager.GetComponent<AudioSource>();
        Host.Set(_manager, "_audioSource", _source);
    }

    [Fact]
    public void MusicPlaysOnlyWhileEnabledAndNotMuted()
    {
        _manager.EnableMusic(true);
        Assert.True(_source.isPlaying);
        _manager.Mute();
        Assert.False(_source.isPlaying);
        _manager.EnableMusic(true);
        Assert.False(_source.isPlaying);
        _manager.Unmute();
        Assert.True(_source.isPlaying);
        _manager.EnableMusic(false);
        Assert.False(_source.isPlaying);
        _manager.Unmute();
        Assert.False(_source.isPlaying);
    }

    [Fact]
    public void ClipsPlayOnlyWhileSfxIsEnabledAndNotMuted()
    {
        AudioClip clip = new AudioClip("click", 0.5f);
        // SFX is still off, so this play is not recorded; only the two plays after Unmute make the
        // count 2.
        _manager.PlayClip(clip, 1f);
        _manager.EnableSFX(true);
        _manager.Mute();
        _manager.PlayClip(clip, 1f);
        Assert.Empty(_source.oneShots);
        _manager.Unmute();
        _manager.PlayClip(clip, 1f);
        _manager.PlayClip(clip, 1f);
        Assert.Equal(2, _source.oneShots.Count);
    }

    [Fact]
    public void OneAtATimeHoldsAClipNameForItsLength()
    {
        _manager.EnableSFX(true);
        AudioClip clip = new AudioClip("coins", 1.5f);
        _manager.PlayClip(clip, 1f, true);
        // One second into the 1.5 s clip its name is still held, so a new clip also named coins is
        // refused, while the play with false as its last argument goes through.
        Host.Run(1f, 0.25f);
        _manager.PlayClip(new AudioClip("coins", 1.5f), 1f, true);
        _manager.PlayClip(clip, 1f, false);
        Assert.Equal(2, _source.oneShots.Count);
        // 0.75 s more makes 1.75 s, past the clip's 1.5 s, so the third play sounds.
        Host.Run(0.75f, 0.25f);
        _manager.PlayClip(clip, 1f, true);
        Assert.Equal(3, _source.oneShots.Count);
    }
}
