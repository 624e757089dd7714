/*
 * Spawns a one-shot explosion at a world position. A host object carries four burst particle
 * systems built by WeaponVfx (flash, fireball, sparks and smoke), along with a short flash light,
 * a sound and a distance-based camera shake. The host is destroyed after 2.3 seconds. A static
 * queue of recent hosts keeps at most eight blasts alive, so rapid calls recycle the oldest.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RepoBazooka;

public sealed class Effects : MonoBehaviour
{
    /// <summary>
    /// Blast hosts in spawn order, shared across all calls and used only to cap how many exist at
    /// once.
    /// </summary>
    private static readonly Queue<GameObject> active = new();

    public static void Blast(Vector3 position)
    {
        while (active.Count > 0 && !active.Peek()) active.Dequeue();
        // With eight live blasts, the oldest is removed early to make room; for example, a ninth
        // rapid call destroys the first.
        if (active.Count >= 8) Destroy(active.Dequeue());

        GameObject host = new("RaldaZo_BlastVisual") { transform = { position = position } };
        host.AddComponent<Effects>();
        active.Enqueue(host);

        ParticleSystem flash = WeaponVfx.System("ImpactFlash", host.transform, true, 0.075f, 2.1f);
        WeaponVfx.ColorFade(flash, Color.white, new Color(1, 0.65f, 0.15f), 0);
        WeaponVfx.Grow(flash, 0.1f);
        WeaponVfx.Emit(flash, position, Vector3.zero, 2.1f, 0.075f, Color.white);

        ParticleSystem fireball = WeaponVfx.System("FireballLobes", host.transform, true, 0.4f, 1.4f);
        WeaponVfx.ColorFade(fireball, new Color(1, 0.78f, 0.13f), new Color(0.7f, 0.06f, 0), 0.2f);
        WeaponVfx.Grow(fireball, 1.6f);
        // Twelve lobes start 0.2 units out along a random direction and fly outward at 1 to 2.5
        // units per second with a slight upward drift.
        for (int index = 0; index < 12; index++)
        {
            Vector3 direction = Random.onUnitSphere;
            WeaponVfx.Emit(fireball, position + direction * 0.2f,
                direction * Random.Range(1, 2.5f) + Vector3.up * 0.3f,
                Random.Range(0.9f, 1.5f), Random.Range(0.24f, 0.44f), Color.white);
        }
        ParticleSystem sparks = WeaponVfx.System("Sparks", host.transform, true, 0.65f, 0.09f);
        WeaponVfx.ColorFade(sparks, new Color(1, 0.85f, 0.25f), new Color(1, 0.17f, 0), 0.35f);
        var glow = sparks.GetComponent<ParticleSystemRenderer>();
        // Stretch mode draws each spark as a streak along its velocity, so faster sparks look
        // longer.
        glow.renderMode = ParticleSystemRenderMode.Stretch; glow.lengthScale = 2; glow.velocityScale = 0.08f;
        // Gravity pulls the sparks into falling arcs instead of straight lines.
        var sparkMain = sparks.main; sparkMain.gravityModifier = 0.7f;
        for (int index = 0; index < 24; index++)
            WeaponVfx.Emit(sparks, position, Random.onUnitSphere * Random.Range(3, 7) + Vector3.up,
                Random.Range(0.055f, 0.1f), Random.Range(0.3f, 0.8f), Color.white);

        ParticleSystem smoke = WeaponVfx.System("LingeringSmoke", host.transform, false, 1.9f, 1.2f);
        WeaponVfx.ColorFade(smoke, new Color(0.32f, 0.29f, 0.24f), new Color(0.16f, 0.17f, 0.18f), 0.35f);
        WeaponVfx.Grow(smoke, 2.2f);
        for (int index = 0; index < 14; index++)
        {
            WeaponVfx.Emit(smoke, position + Random.insideUnitSphere * 0.35f,
                Random.insideUnitSphere * 0.7f + Vector3.up * 0.85f,
                Random.Range(0.8f, 1.5f), Random.Range(1.3f, 2.1f), new Color(1, 1, 1, 0.75f));
        }

        VfxLight.Create(host.transform, 5, 3, 0.18f);
        Assets.Play("impact", position);
        // The shake is skipped when no main camera exists.
        if (Camera.main)
            SemiFunc.CameraShakeImpactDistance(position, 3.5f, 0.13f, 2f, 13);
        // 2.3 seconds matches the particle systems' duration and outlasts the longest particle
        // life of 2.1 seconds, so every particle finishes before its system is removed with the
        // host.
        Destroy(host, 2.3f);
    }
}
