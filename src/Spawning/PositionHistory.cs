/*
 * Keeps the last five saved spots as a capped stack: Push adds at the end and TryPop takes from
 * the end, so the newest spot comes back first.
 */
using System.Collections.Generic;
using JalraNix.IVVaultMenu.Features;

namespace JalraNix.IVVaultMenu.Spawning
{
    /// <summary>Where the player stood, five deep, newest last.</summary>
    internal sealed class PositionHistory
    {
        public const int Capacity = 5;

        private readonly List<SavedSpot> _spots = new List<SavedSpot>(Capacity);

        public int Count
        {
            get { return _spots.Count; }
        }

        public void Push(SavedSpot spot)
        {
            // When five spots are held, the oldest one at index 0 is dropped, so Count never goes
            // above five.
            if (_spots.Count == Capacity)
                _spots.RemoveAt(0);
            _spots.Add(spot);
        }

        public bool TryPop(out SavedSpot spot)
        {
            // When the stack is empty, spot stays default and the method returns false.
            spot = default(SavedSpot);
            if (_spots.Count == 0)
                return false;
            spot = _spots[_spots.Count - 1];
            _spots.RemoveAt(_spots.Count - 1);
            return true;
        }

        public void Clear()
        {
            _spots.Clear();
        }
    }
}
