namespace RepoBazooka;

/// <summary>
/// A shot needs authority, a holder, an unequipped item, at least one bar of
/// battery and an elapsed cooldown.
/// </summary>
public sealed class FireGate
{
    /// <summary>Seconds between shots.</summary>
    public const double Cooldown = 2.0;

    private double next = double.NegativeInfinity;

    public bool TryFire(
        double now, bool authority, bool held, bool equipped, float battery,
        int capacity = 6)
    {
        if (double.IsNaN(now) || double.IsInfinity(now) || float.IsNaN(battery) || float.IsInfinity(battery)
            || !authority || !held || equipped
            || capacity < 1 || battery + .01f < 100f / capacity || now < next)
            return false;
        // The cooldown starts only after a shot that passed; refused attempts don't reset it.
        next = now + Cooldown;
        return true;
    }
}
