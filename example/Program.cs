// Does the engine's part: builds the scene that the game's scripts expect, then runs its frames.
using System;
using TELLETOR.Components;
using UnityEngine;

public static class Program
{
    private const float FrameTime = 1f / 30f;

    public static void Main()
    {
        GameObject app = new GameObject("App");
        app.AddComponent<FramerateController>();
        app.AddComponent<DontDestroyOnLoadScript>();

        CIGAudioManager audio = new GameObject("Audio").AddComponent<CIGAudioManager>();
        Host.Set(audio, "_audioSource", audio.GetComponent<AudioSource>());
        audio.EnableMusic(true);
        audio.EnableSFX(true);

        SpriteAnimation animation = new SpriteAnimation();
        Host.Set(animation, "frames", new[] { new Sprite("wave_0"), new Sprite("wave_1"), new Sprite("wave_2") });
        SpriteAnimator animator = new GameObject("Waves").AddComponent<SpriteAnimator>();
        Host.Set(animator, "clip", animation);

        Host.Run(3f, FrameTime);

        Console.WriteLine("Frame rate: " + Application.targetFrameRate);
        Console.WriteLine("Music playing: " + audio.GetComponent<AudioSource>().isPlaying);
        Console.WriteLine("Waves show: " + animator.SpriteRenderer.sprite.name);
        Console.WriteLine("Ran " + Time.frameCount + " frames, " + Time.time.ToString("F1") + " s.");
    }
}
