using GTA;
using GTA.Native;

namespace JalraNix.IVVaultMenu.Core
{
    internal sealed class SurfaceProbe : ISurfaceProbe
    {
        const float NoWater = -1000f;
        const float Tolerance = 0.01f;

        public float? Ground(float x, float y, float fromZ)
        {
            float z = World.GetGroundZ(new Vector3(x, y, fromZ), GroundType.Highest);
            // Any answer that is not strictly below fromZ is no ground, and neither is one at about 0.
            if (z >= fromZ - Tolerance || System.Math.Abs(z) < Tolerance) return null;
            return z;
        }

        public float? Water(float x, float y, float z)
        {
            // Preset to -1000, which the check below rejects, so a found answer that never writes
            // the pointer still gives null.
            GTA.Native.Pointer height = (GTA.Native.Pointer)NoWater;
            bool found = Function.Call<bool>("GET_WATER_HEIGHT", x, y, z, height);
            float surface = (float)height;
            return found && surface > -999f ? surface : (float?)null;
        }

        // The floor under what stands here, sampled from just above it.
        public float FeetHeight(Vector3 position)
        {
            // With no ground in reach, the feet are taken as one unit below the position.
            float? ground = Ground(position.X, position.Y, position.Z + 1f);
            return ground ?? position.Z - 1f;
        }
    }
}
