using GTA;

namespace JalraNix.IVVaultMenu.Features
{
    /// <summary>
    /// Where a teleport lands and how that was decided, in the form the menu
    /// reads it.
    /// </summary>
    internal struct LandingResult
    {
        public Landing Verdict;
        public float Z;

        /// <summary>The language key of the toast that explains the verdict.</summary>
        public string MessageKey
        {
            get
            {
                // Any verdict other than Blocked shows the no-ground message.
                return Verdict == Landing.Blocked
                    ? "toast.tp.blocked"
                    : "toast.tp.noground";
            }
        }
    }
}
