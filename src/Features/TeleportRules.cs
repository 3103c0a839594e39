using JalraNix.IVVaultMenu.Core;

namespace JalraNix.IVVaultMenu.Features
{
    // Decides where a forward teleport lands, or why it is refused:
    //   - Blocked            something too high to step onto stands on the path or at the target,
    //                        or, when the origin is in the open, a ceiling stands over the path
    //   - No floor           nothing to stand on, or a fall deeper than MaxStepDown
    internal static class TeleportRules
    {
        private const float MaxStepUp = 1.5f;
        private const float MaxStepDown = 4.0f;
        private const float HighProbe = 60f;
        private const float MaxRise = 2.5f;
        private const float WallProbeExtra = 2f;
        // Distance between the tiles tested along the path.
        private const float CorridorSpacing = 1f;

        public static LandingResult Ahead(ISurfaceProbe probe, float fromX, float fromY, float feetZ,
                                          float forwardX, float forwardY, float distance)
        {
            // Whether the origin is under a roof, decided once for the whole path.
            bool covered = Covered(probe, fromX, fromY, feetZ);
            // For a distance of 5 the tiles at 1, 2, 3 and 4 metres are tested. The strict bound
            // leaves the 5-metre target to the separate check below.
            for (float step = 1f; step < distance; step += CorridorSpacing)
            {
                if (Wall(probe, fromX + forwardX * step, fromY + forwardY * step, feetZ, covered))
                    return new LandingResult { Verdict = Landing.Blocked };
            }

            // Then the destination itself.
            float x = fromX + forwardX * distance;
            float y = fromY + forwardY * distance;
            if (Wall(probe, x, y, feetZ, covered))
                return new LandingResult { Verdict = Landing.Blocked };

            // Read both answers so the choice between ground and water is made here.
            float? ground = probe.Ground(x, y, feetZ + MaxStepUp);
            float? water = probe.Water(x, y, feetZ + MaxStepUp);

            // Water above the ground and no higher than a step to climb wins.
            if (water.HasValue && (!ground.HasValue || water.Value > ground.Value)
                               && water.Value <= feetZ + MaxStepUp)
                return new LandingResult { Verdict = Landing.Ok, Z = water.Value };

            // A fall may be at most four metres: with feet at 10, ground at 6 passes but 5.9 gives
            // NoGround.
            return ground.HasValue && ground.Value >= feetZ - MaxStepDown
                ? new LandingResult { Verdict = Landing.Ok, Z = ground.Value }
                : new LandingResult { Verdict = Landing.NoGround, Z = 0f };
        }

        private static bool Covered(ISurfaceProbe probe, float x, float y, float feetZ)
        {
            float? ground = probe.Ground(x, y, feetZ + HighProbe);
            // With feet at 10, the search starts at 70. A first surface at 15 is above 12.5, so
            // the origin counts as covered.
            return ground.HasValue && ground.Value > feetZ + MaxRise;
        }

        // A tile is a wall when the ground found just above head height is higher than a step up,
        // or, when the origin is in the open, when a ceiling stands over the tile.
        private static bool Wall(ISurfaceProbe probe, float x, float y, float feetZ, bool covered)
        {
            // With feet at 10 this searches from 14.5. Ground at 12 is above the 11.5 step limit,
            // so the tile is a wall.
            float? groundAhead = probe.Ground(x, y, feetZ + MaxRise + WallProbeExtra);
            if (groundAhead.HasValue && groundAhead.Value > feetZ + MaxStepUp) return true;
            if (covered) return false; // already under a roof: every tile judges by its floor alone

            float? ceilingAhead = probe.Ground(x, y, feetZ + HighProbe);
            return ceilingAhead.HasValue && ceilingAhead.Value > feetZ + MaxRise;
        }
    }
}
