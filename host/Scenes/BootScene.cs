/*
 * Creates the scene-spanning boot objects: a sound manager given single placeholder engine clips,
 * a scene fader holding an active canvas child, and standalone objects for login, ads, purchases
 * and special offers, with the purchase manager handed the session's car data.
 */
using UnityEngine;

// The boot objects that live across scenes (DontDestroyOnLoad singletons).
public static class BootScene
{
    public static void Build(Session session)
    {
        var sound = new GameObject("SoundManager");
        SoundManager soundManager = sound.AddComponent<SoundManager>();
        Kit.Set(soundManager, "engineAccelerationSounds", new[] { Kit.Placeholder<AudioClip>("engineAcceleration") });
        Kit.Set(soundManager, "engineTopSpeedSounds", new[] { Kit.Placeholder<AudioClip>("engineTopSpeed") });
        // Runs after the two clip arrays are set, on the same component.
        Kit.FillBlanks(soundManager, sound.transform);

        var fader = new GameObject("SceneFader");
        GameObject fadeCanvas = Kit.Node("FadeCanvas", fader.transform, true, typeof(Canvas));
        Kit.Add<SceneFader>(fader, ("fadeCanvas", fadeCanvas));

        new GameObject("GPSLogin").AddComponent<GPSLogin>();
        new GameObject("AdmobController").AddComponent<AdmobController>();
        Kit.Add<IAPManager>(new GameObject("IAPManager"), ("carsSO", session.data.cars));
        new GameObject("SpecialOfferController").AddComponent<SpecialOfferController>();
    }
}
