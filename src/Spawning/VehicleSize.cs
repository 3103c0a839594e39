namespace JalraNix.IVVaultMenu.Spawning
{
    /// <summary>
    /// A model's size in metres; Bottom is the distance from the model origin down to its lowest point.
    /// </summary>
    internal struct VehicleSize
    {
        public float Width;
        public float Length;
        public float Height;
        public float Bottom;

        /// <summary>The size used when the model gives none: a 4.6 × 2.0 car, a boat 2.4 wide, a 12 × 3 helicopter.</summary>
        public static VehicleSize Fallback(SpawnKind kind)
        {
            switch (kind)
            {
                case SpawnKind.Boat:       return new VehicleSize { Width = 2.4f, Length = 7f, Height = 2.5f, Bottom = 0.8f };
                case SpawnKind.Helicopter: return new VehicleSize { Width = 3f, Length = 12f, Height = 3.5f, Bottom = 1f };
                default:                   return new VehicleSize { Width = 2f, Length = 4.6f, Height = 1.5f, Bottom = 0.5f };
            }
        }
    }
}
