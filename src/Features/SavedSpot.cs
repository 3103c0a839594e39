using System;
using System.Globalization;

namespace JalraNix.IVVaultMenu.Features
{
    // One teleport destination: a position plus the heading faced on arrival, written as
    // "x,y,z,heading". Shared by saved locations and the teleport undo history.
    internal struct SavedSpot
    {
        // Bounds of a usable position. A parsed entry outside them fails like a malformed line.
        private const float MaxHorizontal = 10000f;
        private const float MinHeight = -200f;
        private const float MaxHeight = 2000f;
        private const int FieldCount = 4;

        public float X;
        public float Y;
        public float Z;
        public float Heading;

        public string Format()
        {
            // Two decimals for position and one for heading, so 12.345 is written as 12.35. The
            // invariant culture keeps a dot as the decimal mark, because a decimal comma would
            // split into extra fields.
            return string.Format(CultureInfo.InvariantCulture, "{0:0.00},{1:0.00},{2:0.00},{3:0.0}",
                                 X, Y, Z, Heading);
        }

        public static bool TryParse(string text, out SavedSpot spot)
        {
            spot = default(SavedSpot);
            if (string.IsNullOrEmpty(text)) return false;
            var parts = text.Split(',');
            // Exactly four fields are accepted, so a value written with a decimal comma gives too
            // many parts and fails here.
            if (parts.Length != FieldCount) return false;

            var values = new float[FieldCount];
            for (int i = 0; i < FieldCount; i++)
            {
                // NaN and infinity parse successfully under NumberStyles.Float, so they are
                // refused separately.
                if (!float.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture,
                                    out values[i]) || float.IsNaN(values[i]) || float.IsInfinity(values[i]))
                    return false;
            }

            // The horizontal bound applies to the absolute value, so -10000 to 10000 passes.
            // Heading is never range-checked.
            if (Math.Abs(values[0]) > MaxHorizontal || Math.Abs(values[1]) > MaxHorizontal
                || values[2] < MinHeight || values[2] > MaxHeight) return false;

            spot = new SavedSpot { X = values[0], Y = values[1], Z = values[2], Heading = values[3] };
            return true;
        }
    }
}
