/*
 * Attaches exhaust visuals to a moving rocket. Awake builds a child root slightly behind the
 * object that holds looping smoke, a flame and a streak, and adds a steady light to the rocket
 * itself. Release detaches that root so the trail lingers and fades in place instead of vanishing
 * with the rocket.
 */
using UnityEngine;

namespace RepoBazooka;

public sealed class RocketTrail : MonoBehaviour
{
    private GameObject trailRoot;
    private ParticleSystem smoke, exhaust;
    private TrailRenderer streak;
    private bool released;

    private void Awake()
    {
        trailRoot = new GameObject("Bazooka_RocketTrail");
        trailRoot.transform.SetParent(transform, false);
        // 0.25 units back along local Z places the trail behind the object's forward axis.
        trailRoot.transform.localPosition = new Vector3(0, 0, -0.25f);

        smoke = WeaponVfx.System("RocketSmoke", trailRoot.transform, false, 0.75f, 0.22f);
        WeaponVfx.Grow(smoke, 2.3f);
        WeaponVfx.ColorFade(smoke, new Color(0.64f, 0.61f, 0.53f), new Color(0.25f, 0.25f, 0.25f), 0.1f);
        // WeaponVfx.System makes burst-only systems, so looping and emission are switched back on
        // here for a continuous trail.
        var main = smoke.main; main.loop = true; main.startSpeed = 0.12f;
        var emission = smoke.emission; emission.enabled = true; emission.rateOverTime = 32;
        var velocity = smoke.velocityOverLifetime; velocity.enabled = true;
        // World-space upward velocity makes the smoke rise whichever way the rocket points.
        velocity.space = ParticleSystemSimulationSpace.World; velocity.y = 0.4f;

        exhaust = WeaponVfx.System("RocketFlame", trailRoot.transform, true, 0.12f, 0.25f);
        WeaponVfx.ColorFade(exhaust, new Color(1, 0.72f, 0.15f), new Color(1, 0.15f, 0.01f), 0.1f);
        var flameMain = exhaust.main; flameMain.loop = true;
        var flameEmission = exhaust.emission; flameEmission.enabled = true; flameEmission.rateOverTime = 40;

        streak = trailRoot.AddComponent<TrailRenderer>();
        streak.sharedMaterial = WeaponVfx.ParticleMaterial(true);
        streak.time = 0.15f; streak.startWidth = 0.11f; streak.endWidth = 0;
        streak.minVertexDistance = 0.12f;
        streak.colorGradient = WeaponVfx.Fade(new Color(1, 0.7f, 0.2f), new Color(1, 0.15f, 0), 0.1f);
        streak.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        // The light is parented to the rocket, not the trail root, so Release leaves it in place;
        // its 4.2 second life keeps it at full brightness because fading applies only under one
        // second.
        VfxLight.Create(transform, 1.8f, 1.15f, 4.2f);
    }

    public void Release()
    {
        // The guard makes repeated calls harmless and skips a root that is already destroyed.
        if (released || !trailRoot) return;
        released = true;
        // Keeping the world position leaves the trail where it was at the moment of detaching.
        trailRoot.transform.SetParent(null, true);
        streak.emitting = false;
        smoke.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        exhaust.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        // StopEmitting lets existing particles finish; 0.9 seconds outlasts the 0.75 second smoke
        // life.
        Destroy(trailRoot, 0.9f);
    }
}
