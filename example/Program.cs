// The start: a short console host that plays the mod loader's part, loading each plugin as a
// component on a new GameObject.
using UnityEngine;

namespace Example;

public static class Program
{
    public static int Main()
    {
        // The item library's plugin loads first, as the bazooka depends on it.
        new GameObject("REPOLib").AddComponent<REPOLib.Plugin>();
        // With --bazooka-selftest the plugin's Awake runs the checks and ends the process.
        new GameObject(RepoBazooka.Plugin.Id).AddComponent<RepoBazooka.Plugin>();
        return 0;
    }
}
