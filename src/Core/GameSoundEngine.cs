/*
 * Implements ISoundEngine by passing each call straight to a game native: GET_SOUND_ID hands out
 * an id, PLAY_SOUND_FRONTEND plays a named frontend sound on it, HAS_SOUND_FINISHED polls it, and
 * STOP_SOUND and RELEASE_SOUND_ID end it.
 */
using GTA;
using GTA.Native;

namespace JalraNix.IVVaultMenu.Core
{
    internal sealed class GameSoundEngine : ISoundEngine
    {
        public int TakeId()
        {
            return Function.Call<int>("GET_SOUND_ID");
        }

        public void Release(int id)
        {
            Function.Call("RELEASE_SOUND_ID", id);
        }

        public void Stop(int id)
        {
            Function.Call("STOP_SOUND", id);
        }

        public bool HasFinished(int id)
        {
            return Function.Call<bool>("HAS_SOUND_FINISHED", id);
        }

        public void Play(int id, string name)
        {
            Function.Call("PLAY_SOUND_FRONTEND", id, name);
        }
    }
}
