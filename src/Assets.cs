/*
 * Loads resources embedded in the assembly under the "Bazooka." prefix and turns them into Unity
 * objects, caching meshes, materials and clips by key in static dictionaries so repeated requests
 * reuse one instance. Model parses OBJ text into one mesh per material group and hangs each under
 * a new root with a colored material from Material. Clip reads 16-bit mono PCM from fixed WAV
 * header offsets. Play spawns a short-lived 3D AudioSource per sound and keeps at most eight alive
 * by destroying the oldest.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace RepoBazooka;

/// <summary>
/// Embedded OBJ meshes, audio samples and the item icon. Generated meshes are
/// merged per material, so each model is only a few draw calls.
/// </summary>
public static class Assets
{
    public static Stream Open(string name)
        => Assembly.GetExecutingAssembly().GetManifestResourceStream("Bazooka." + name);

    /// <summary>The inventory-card image used by the game HUD and item shop.</summary>
    private static Sprite itemIcon;

    public static Sprite ItemIcon()
    {
        // Unity's overloaded truthiness treats a destroyed sprite as missing, so it is rebuilt
        // rather than returned.
        if (itemIcon) return itemIcon;
        using var stream = Open("item-icon.png");
        // LoadImage needs a byte array, so the stream is first copied whole into memory.
        using var copy = new MemoryStream(); stream.CopyTo(copy);
        // LoadImage replaces the 2x2 starting size with the PNG's own dimensions.
        var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        if (!texture.LoadImage(copy.ToArray()))
            throw new InvalidOperationException("Cannot decode bazooka icon");
        texture.name = "ChubbyBazookaIcon";
        // The sprite covers the whole texture, pivots at its centre and uses 100 pixels per unit.
        itemIcon = Sprite.Create(texture,
            new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
        return itemIcon;
    }

    private static readonly Dictionary<string, Mesh> meshes = new();
    private static readonly Dictionary<string, Material> materials = new();
    private static readonly Dictionary<string, AudioClip> audio = new();

    public static Material Material(string key)
    {
        // Every model piece with the same material name shares this one instance, so changing it
        // recolors all of them.
        if (materials.TryGetValue(key, out var cached)) return cached;
        var shader = Shader.Find("Standard");
        if (!shader) shader = Shader.Find("Unlit/Color");
        if (!shader) throw new InvalidOperationException("No supported shader available");
        cached = new Material(shader) { name = "Bazooka_" + key };
        // Only "olive", "orange" and "metal" have their own colors; any other key, "black"
        // included, gets the near-black default.
        cached.color = key == "olive" ? new Color(.18f,.25f,.12f) :
                       key == "orange" ? new Color(.95f,.3f,.045f) :
                       key == "metal" ? new Color(.29f,.33f,.3f) :
                       new Color(.055f,.065f,.06f);
        // These properties exist only on the Standard shader, so the Unlit/Color fallback skips
        // them.
        if (cached.HasProperty("_Glossiness"))
            cached.SetFloat("_Glossiness", key == "metal" ? .48f : key == "black" ? .22f : .28f);
        if (cached.HasProperty("_Metallic")) cached.SetFloat("_Metallic", key == "metal" ? .65f : 0f);
        materials.Add(key, cached);
        return cached;
    }

    public static GameObject Model(string name, Transform parent)
    {
        var root = new GameObject(name + "_Visual"); root.transform.SetParent(parent, false);
        var vertices = new List<Vector3>();
        var groups = new Dictionary<string, List<Vector3>>();
        // Faces that appear before any usemtl line fall into the olive group.
        string material = "olive";
        using (var obj = Open(name + ".obj"))
        using (var reader = new StreamReader(obj))
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // Face tokens go straight to int.Parse, so faces must list bare 1-based vertex
                // indices with no slash-separated texture or normal parts.
                var parts = line.Split(new[] { ' ' },
                    StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;
                if (parts[0] == "v")
                    vertices.Add(new Vector3(
                        float.Parse(parts[1], CultureInfo.InvariantCulture),
                        float.Parse(parts[2], CultureInfo.InvariantCulture),
                        float.Parse(parts[3], CultureInfo.InvariantCulture)));
                if (parts[0] == "usemtl") material = parts[1];
                if (parts[0] == "f")
                {
                    if (!groups.ContainsKey(material))
                        groups.Add(material, new List<Vector3>());
                    // Only the first three indices are read, so a quad "f 1 2 3 4" adds just the
                    // triangle 1-2-3.
                    for (int i = 1; i <= 3; i++)
                        groups[material].Add(vertices[int.Parse(parts[i],
                                CultureInfo.InvariantCulture) - 1]);
                }
            }
        }
        foreach (var entry in groups)
        {
            var meshName = name + ":" + entry.Key;
            // Meshes are cached by "model:material", but the OBJ text is still parsed on every
            // call before the cache is checked.
            if (!meshes.TryGetValue(meshName, out var mesh))
            {
                mesh = new Mesh { name = meshName };
                mesh.vertices = entry.Value.ToArray();
                // No vertex is shared: two faces give six vertices and triangles 0..5, so
                // RecalculateNormals yields flat per-face shading.
                var triangles = new int[entry.Value.Count];
                for (int i = 0; i < triangles.Length; i++) triangles[i] = i;
                mesh.triangles = triangles; mesh.RecalculateNormals(); mesh.RecalculateBounds();
                meshes.Add(meshName, mesh);
            }
            var piece = new GameObject(entry.Key); piece.transform.SetParent(root.transform, false);
            piece.AddComponent<MeshFilter>().sharedMesh = mesh;
            piece.AddComponent<MeshRenderer>().sharedMaterial = Material(entry.Key);
        }
        return root;
    }

    public static AudioClip Clip(string name)
    {
        if (audio.TryGetValue(name, out var cached)) return cached;
        // RIFF/PCM: 24 = sample-rate, 40 = data byte length.
        using var wav = new BinaryReader(Open(name + ".wav"));
        wav.BaseStream.Position = 24; int rate = wav.ReadInt32();
        // This assumes the canonical 44-byte header; after the length is read the stream sits at
        // byte 44, where the samples begin.
        wav.BaseStream.Position = 40; int bytes = wav.ReadInt32();
        // Two bytes per 16-bit sample on one channel: 88200 data bytes give 44100 samples, one
        // second at 44100 Hz.
        var samples = new float[bytes / 2];
        // Dividing by 32768 maps -32768..32767 onto -1 to just under 1.
        for (int i = 0; i < samples.Length; i++) samples[i] = wav.ReadInt16() / 32768f;
        cached = AudioClip.Create("Bazooka_" + name, samples.Length, 1, rate, false);
        cached.SetData(samples, 0);
        audio.Add(name, cached);
        return cached;
    }

    private static readonly List<AudioSource> voices = new();

    public static void Play(string name, Vector3 position)
    {
        // Sources already destroyed after their clip ended are pruned first, so only live ones
        // count toward the cap.
        voices.RemoveAll(voice => !voice);
        if (voices.Count >= 8)
        {
            // The oldest still-playing voice, at index 0, is cut off to make room.
            UnityEngine.Object.Destroy(voices[0].gameObject);
            voices.RemoveAt(0);
        }
        var source = new GameObject("Bazooka_Sound");
        source.transform.position = position;
        var player = source.AddComponent<AudioSource>();
        player.clip = Clip(name);
        // Fully 3D, with linear falloff from full volume at 4 units to silence at 45.
        player.spatialBlend = 1; player.minDistance = 4; player.maxDistance = 45;
        player.rolloffMode = AudioRolloffMode.Linear; player.volume = 0.85f;
        player.dopplerLevel = 0;
        if (AudioManager.instance)
            player.outputAudioMixerGroup = AudioManager.instance.SoundMasterGroup;
        voices.Add(player);
        player.Play();
        // The object outlives its clip by 0.1 s, and the prune at the top of Play then drops it.
        UnityEngine.Object.Destroy(source, player.clip.length + .1f);
    }
}
