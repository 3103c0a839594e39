namespace JalraNix.IVVaultMenu.Spawning
{
    /// <summary>
    /// How a probed water surface is weighed against the ground beneath it.
    /// </summary>
    internal static class TeleportGround
    {
        /// <summary>Water counts when there is water and either no ground or ground below it.</summary>
        public static bool WaterCounts(float? ground, float? water)
        {
            return water.HasValue && (!ground.HasValue || water.Value > ground.Value);
        }
    }
}
