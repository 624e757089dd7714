/*
 * Builds particle effects entirely from code. ParticleMaterial lazily creates one soft procedural
 * puff texture and two cached materials, additive for fire and alpha-blended for smoke. System
 * builds a silent world-space particle system on that material, which callers fill by hand with
 * Emit and shape with Grow and ColorFade. Muzzle composes these into a short-lived flash. VfxLight
 * adds point lights that fade and destroy themselves under a global cap of six.
 */
using System;
using UnityEngine;

namespace RepoBazooka;

public static class WeaponVfx
{
    /// <summary>
    /// Each material is cached per blend mode and reused by every later call.
    /// </summary>
    private static Material fire;
    private static Material smoke;
    private static Texture2D sprite;
    public static Material ParticleMaterial(bool additive)
    {
        if (additive && fire) return fire;
        if (!additive && smoke) return smoke;

        // The texture is built once and shared by both materials.
        if (!sprite)
        {
            sprite = new Texture2D(32, 32, TextureFormat.RGBA32, false)
            {
                name = "Bazooka_ProceduralPuff32",
                wrapMode = TextureWrapMode.Clamp
            };
            for (int x = 0; x < 32; x++)
            {
                for (int y = 0; y < 32; y++)
                {
                    // Pixel centres 0 to 31 map to -1 to 1, with 15.5 as the exact centre.
                    float dx = (x - 15.5f) / 15.5f, dy = (y - 15.5f) / 15.5f;
                    float radius = Mathf.Sqrt(dx * dx + dy * dy);
                    // Seven lobes around the edge vary the outline radius by up to 7 percent,
                    // giving a puff rather than a disc.
                    float wobble = 1 + 0.07f * Mathf.Sin(Mathf.Atan2(dy, dx) * 7);
                    // Alpha is 1 well inside the shape and 0 beyond the wobbly edge, ramping over
                    // 0.4 of the radius; squaring softens the ramp, so radius 0.8 with wobble 1
                    // gives 0.5, stored as 0.25.
                    float alpha = Mathf.Clamp01((wobble - radius) * 2.5f);
                    sprite.SetPixel(x, y, new Color(1f, 1f, 1f, alpha * alpha));
                }
            }
            // Uploads the texture without mipmaps and frees the CPU copy, so its pixels can't be
            // edited afterwards.
            sprite.Apply(false, true);
        }

        Shader shader = additive ? Shader.Find("Legacy Shaders/Particles/Additive")
                                  : Shader.Find("Sprites/Default");
        // If the additive legacy shader is missing, fire falls back to the alpha shader; if both
        // are missing, the call throws.
        if (!shader) shader = Shader.Find("Sprites/Default");
        if (!shader) throw new InvalidOperationException("Bazooka particle shader unavailable");
        Material material = new(shader)
        {
            name = additive ? "Bazooka_Fire_Additive" : "Bazooka_Smoke_Alpha",
            mainTexture = sprite
        };
        // Only shaders that expose _TintColor get it, so Sprites/Default is left untouched.
        if (material.HasProperty("_TintColor")) material.SetColor("_TintColor", Color.white);
        if (additive) fire = material; else smoke = material;
        return material;
    }
    /// <summary>
    /// Colour blends from the first to the second value by 70 percent of the lifetime and then
    /// holds. Alpha stays near full until fadeStart and then falls to 0; for example, fadeStart
    /// 0.35 gives 1 at birth, 0.85 at 35 percent and 0 at death.
    /// </summary>
    public static Gradient Fade(Color from, Color to, float fadeStart)
    {
        Gradient gradient = new();
        gradient.SetKeys(
            new[] { new GradientColorKey(from, 0), new GradientColorKey(to, 0.7f) },
            new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(0.85f, fadeStart), new GradientAlphaKey(0, 1) });
        return gradient;
    }
    /// <summary>
    /// Returns a playing but silent system: nothing spawns until Emit is called. The life and size
    /// arguments become the default lifetime and start size.
    /// </summary>
    public static ParticleSystem System(string name, Transform parent, bool additive, float life, float size)
    {
        GameObject host = new(name);
        host.transform.SetParent(parent, false);
        ParticleSystem ps = host.AddComponent<ParticleSystem>();
        // Clears anything the new component may have started before its settings change.
        ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        var main = ps.main;
        main.playOnAwake = false; main.loop = false; main.duration = 2.3f;
        main.startLifetime = life; main.startSpeed = 0; main.startSize = size;
        // World space keeps emitted particles where they were placed even when the host moves;
        // each system holds at most 96 particles.
        main.maxParticles = 96; main.simulationSpace = ParticleSystemSimulationSpace.World;
        var emission = ps.emission; emission.enabled = false;
        var shape = ps.shape; shape.enabled = false;
        ParticleSystemRenderer renderer = ps.GetComponent<ParticleSystemRenderer>();
        renderer.sharedMaterial = ParticleMaterial(additive);
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        // A maxParticleSize of 1 caps each particle at one viewport on screen.
        renderer.receiveShadows = false; renderer.maxParticleSize = 1;
        // Play is needed so that manually emitted particles simulate.
        ps.Play();
        return ps;
    }
    public static void Emit(ParticleSystem ps, Vector3 position, Vector3 velocity, float size, float life, Color color)
    {
        // Per-particle values override the system defaults; the random rotation in degrees keeps
        // identical sprites from lining up.
        ParticleSystem.EmitParams emit = new()
        {
            position = position, velocity = velocity, startSize = size,
            startLifetime = life, startColor = color, rotation = UnityEngine.Random.Range(0, 360)
        };
        ps.Emit(emit, 1);
    }
    public static void Grow(ParticleSystem ps, float end)
    {
        var module = ps.sizeOverLifetime;
        module.enabled = true;
        // The size multiplier starts at 0.45, reaches 1 at 30 percent of the lifetime, then eases
        // toward end; for example, end 2.2 leaves smoke at 2.2 times its start size.
        module.size = new ParticleSystem.MinMaxCurve(1, new AnimationCurve(
            new Keyframe(0, 0.45f), new Keyframe(0.3f, 1), new Keyframe(1, end)));
    }
    public static void ColorFade(ParticleSystem ps, Color start, Color end, float fadeStart)
    {
        var module = ps.colorOverLifetime;
        module.enabled = true;
        module.color = new ParticleSystem.MinMaxGradient(Fade(start, end, fadeStart));
    }
    public static void Muzzle(Vector3 position, Vector3 direction)
    {
        GameObject host = new("Bazooka_MuzzleFlash");
        host.transform.position = position;

        ParticleSystem fire = System("MuzzleFlame", host.transform, true, 0.22f, 0.45f);
        ColorFade(fire, new Color(1, 0.95f, 0.55f), new Color(1, 0.18f, 0.015f), 0.25f);
        Grow(fire, 0.2f);
        for (int index = 0; index < 9; index++)
        {
            // Nine flame puffs march along the direction, from 0.04 to 0.64 units out. Later puffs
            // are faster (2 to 3.2), smaller (0.48 to 0.224) and longer-lived (0.17 to 0.226),
            // which forms a tapering cone.
            Emit(fire, position + direction * (0.04f + index * 0.075f),
                direction * (2f + index * 0.15f), 0.48f - index * 0.032f,
                0.17f + index * 0.007f, Color.white);
        }

        ParticleSystem smoke = System("MuzzleSmoke", host.transform, false, 0.6f, 0.35f);
        ColorFade(smoke, new Color(0.48f, 0.43f, 0.33f), new Color(0.22f, 0.22f, 0.22f), 0.15f);
        Grow(smoke, 2.5f);
        for (int index = 0; index < 7; index++)
        {
            Emit(smoke, position + direction * 0.2f,
                direction * 0.9f + UnityEngine.Random.insideUnitSphere * 0.7f + Vector3.up * 0.3f,
                UnityEngine.Random.Range(0.2f, 0.4f), UnityEngine.Random.Range(0.4f, 0.65f),
                new Color(1, 1, 1, 0.55f));
        }
        VfxLight.Create(host.transform, 3.5f, 2f, 0.12f);
        // 0.85 seconds outlasts the longest smoke life of 0.65 seconds and the 0.12 second light.
        UnityEngine.Object.Destroy(host, 0.85f);
    }
}

public sealed class VfxLight : MonoBehaviour
{
    /// <summary>
    /// Counts live lights across all instances; Create refuses new lights at six, and OnDestroy
    /// decrements the count.
    /// </summary>
    public static int Active;
    private Light lamp;
    private float age, duration, intensity;
    public static void Create(Transform parent, float range, float brightness, float life)
    {
        // At the cap no light is made, so callers get no flash rather than an error.
        if (Active >= 6) return;
        GameObject host = new("Bazooka_FlashLight");
        host.transform.SetParent(parent, false);
        Light light = host.AddComponent<Light>();
        light.type = LightType.Point;
        light.color = new Color(1, 0.42f, 0.08f);
        light.range = range;
        light.intensity = brightness;
        light.shadows = LightShadows.None;
        VfxLight behavior = host.AddComponent<VfxLight>();
        behavior.lamp = light; behavior.duration = life; behavior.intensity = brightness;
        Active++;
    }
    private void Update()
    {
        age += Time.deltaTime;
        // Lights shorter than one second fade linearly, so a duration of 0.18 at age 0.09 is at
        // half brightness; longer lights hold full brightness until destroyed.
        lamp.intensity = intensity * (duration < 1 ? (1 - age / duration) : 1);
        if (age >= duration) Destroy(gameObject);
    }
    /// <summary>
    /// Clamped so the count never goes below zero.
    /// </summary>
    private void OnDestroy() => Active = Mathf.Max(0, Active - 1);
}
