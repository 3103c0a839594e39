using System.Collections.Generic;

namespace JalraNix.IVVaultMenu.Spawning
{
    /// <summary>
    /// What VehicleSpawner.DebugInfo hands the marker: the preview machine's state and counts, the
    /// recorded probes, the placement checks, and the ground and water reads at the marked spot.
    /// </summary>
    internal sealed class SpawnDebugInfo
    {
        public List<ProbeHit> Hits;
        public float FeetZ;
        public PreviewState State;
        public int ModelsHeld;
        public int Previews;
        public int PeakModelsHeld;
        public int PeakPreviews;
        public List<string> Checks;
        public float? GroundZ;
        public float? WaterZ;
    }
}
