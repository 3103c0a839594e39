namespace JalraNix.IVVaultMenu.Features
{
    /// <summary>
    /// One move asked of SafeTeleport. Z and Heading are nullable: a waypoint gives no height and 0
    /// is a real one; no heading keeps the current one.
    /// </summary>
    internal sealed class TeleportRequest
    {
        public float X;
        public float Y;
        public float? Z;
        public float? Heading;

        /// <summary>Z is the landing height itself, not where the search for a surface starts.</summary>
        public bool ExactZ;

        /// <summary>A short hop from where the player stands (up, ground, forward): it lands at once.</summary>
        public bool Local;

        /// <summary>The spot left is not put on the history (going back through it).</summary>
        public bool SkipHistory;

        /// <summary>Where the request came from and what it is, for the log.</summary>
        public string Source;
        public string Note;

        /// <summary>The toast on landing, already translated.</summary>
        public string Done;
    }
}
