/*
 * Engine-side contracts for sounds addressed by integer ids and for ground and water probes that
 * return nullable heights.
 */
namespace JalraNix.IVVaultMenu.Core
{
    internal interface ISoundEngine
    {
        int TakeId();
        void Release(int id);
        void Stop(int id);
        bool HasFinished(int id);
        void Play(int id, string name);
    }

    internal interface ISurfaceProbe
    {
        float? Ground(float x, float y, float fromZ);
        float? Water(float x, float y, float z);
    }
}
