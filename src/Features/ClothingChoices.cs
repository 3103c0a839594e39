/*
 * Filters a ped component's drawables and textures down to the combinations a validity check
 * accepts, and maps menu indexes onto them. Read gets the counts and the check as callbacks, so it
 * makes no engine calls itself. Out-of-range counts leave a single drawable, or the whole part,
 * empty. Menu indexes wrap around the kept lists, and prop slots use a list in which index 0 means
 * none and list index n means prop n-1.
 */
using System;
using System.Collections.Generic;

namespace JalraNix.IVVaultMenu.Features {
    internal sealed class ClothingStyle {
        public ClothingStyle(int drawable, List<int> textures) {
            Drawable = drawable;
            Textures = textures;
        }

        public int Drawable { get; private set; }
        public List<int> Textures { get; private set; }
    }

    internal sealed class ClothingChoices {
        public const int MaxStyles = 64;
        public const int MaxTextures = 32;
        public const int MaxProps = 10;

        readonly List<ClothingStyle> _styles;

        ClothingChoices(List<ClothingStyle> styles) {
            _styles = styles;
        }

        public System.Collections.Generic.IList<ClothingStyle> Styles {
            get { return _styles.AsReadOnly(); }
        }

        /// <summary>
        /// A choice exists with two styles, or with one style that has two or more colours; one
        /// style with one colour gives nothing to cycle through.
        /// </summary>
        public bool HasChoice { get { return _styles.Count > 1 || (_styles.Count == 1 && _styles[0].Textures.Count > 1); } }

        public static ClothingChoices Read(int drawables, Func<int, int> textures, Func<int, int, bool> valid) {
            var styles = new List<ClothingStyle>();
            // Zero, negative or more than 64 drawables yields no styles at all.
            if (drawables <= 0 || drawables > MaxStyles) { return new ClothingChoices(styles); }
            for (int d = 0; d < drawables; d++) {
                int count = textures(d);
                // A drawable with no textures or more than 32 is skipped, as is one where no
                // texture passes the check.
                if (count <= 0 || count > MaxTextures) { continue; }
                var kept = new List<int>();
                for (int t = 0; t < count; t++) { if (valid(d, t)) { kept.Add(t); } }
                if (kept.Count > 0) { styles.Add(new ClothingStyle(d, kept)); }
            }
            return new ClothingChoices(styles);
        }

        // position in the kept list of the outfit the player wears, or -1 when their outfit was lost
        // to the guards above
        public int StyleIndexOf(int drawable) {
            for (int i = 0; i < _styles.Count; i++) { if (_styles[i].Drawable == drawable) { return i; } }
            return -1;
        }

        public int TextureIndexOf(int styleIndex, int texture) {
            if (styleIndex < 0 || styleIndex >= _styles.Count) { return -1; }
            return _styles[styleIndex].Textures.IndexOf(texture);
        }

        public ClothingStyle StyleAt(int styleIndex) {
            // Null only when no style was kept; any other index wraps, so -1 picks the last style.
            return _styles.Count == 0 ? null : _styles[Wrap(styleIndex, _styles.Count)];
        }

        // what to put on. Switching outfit starts that outfit on its first colour; changing
        // colour keeps the outfit the player already has.
        public bool TryGet(int styleIndex, int textureIndex, bool styleChanged, out int drawable, out int texture) {
            drawable = -1;
            texture = -1;
            ClothingStyle style = StyleAt(styleIndex);
            if (style == null) { return false; }
            drawable = style.Drawable;
            // Textures holds texture numbers, not positions, so with kept textures {0, 2} index 1
            // gives texture 2.
            texture = style.Textures[styleChanged ? 0 : Wrap(textureIndex, style.Textures.Count)];
            return true;
        }

        public static int Wrap(int index, int count) {
            if (count <= 0) { return 0; }
            int r = index % count;
            // The C# remainder keeps the sign: Wrap(-1, 3) gives -1 % 3 = -1, plus 3 is 2.
            return r < 0 ? r + count : r;
        }

        public static bool PropIsNone(int raw) {
            // Negative values and 255 or more are read as no prop worn.
            return raw < 0 || raw >= 255;
        }

        public static int PropListIndex(int raw, int count) {
            // Raw prop 3 with 5 props gives list index 4; a raw value at or past count falls back
            // to 0, none.
            return PropIsNone(raw) || raw >= count ? 0 : raw + 1;
        }

        // -1 is taking it off; 0..count-1 is the prop with that number
        public static int PropFromList(int listIndex, int count) {
            // The list has count + 1 entries because entry 0 is none; with 3 props, list index 4
            // wraps to 0 and gives -1.
            int i = Wrap(listIndex, count + 1);
            return i == 0 ? -1 : i - 1;
        }

        public static int CountProps(Func<int, bool> takes) {
            int count = 0;
            // Counting stops at the first number the callback rejects, or at 10, so any props
            // after a gap are not counted.
            while (count < MaxProps && takes(count)) { count++; }
            return count;
        }
    }
}
