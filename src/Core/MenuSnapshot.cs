/*
 * Plain data describing the menu: the keys it navigates with, its item count and the state of an
 * item, plus the kinds of sound the menu can play.
 */
using System.Windows.Forms;

namespace JalraNix.IVVaultMenu.Core
{
    /// <summary>
    /// None = 0 is also the Kind of a default-initialised MenuSnapshot.
    /// </summary>
    internal enum MenuItemKind
    {
        None = 0,
        Button = 1,
        CheckBox = 2,
        List = 3,
        Slider = 4,
    }

    internal struct MenuSnapshot
    {
        public bool Open;
        public Keys Up;
        public Keys Down;
        public Keys Left;
        public Keys Right;
        public Keys Accept;
        public Keys Back;
        public int ItemCount;
        public bool HasParent;
        public bool ReadOnly;
        public MenuItemKind Kind;
        public bool Enabled;
        public bool Checked;
        public int ListCount;
    }

    internal enum MenuSoundKind
    {
        Highlight = 0,
        SliderUp = 1,
        SliderDown = 2,
        Select = 3,
        Error = 4,
        ToggleOn = 5,
        ToggleOff = 6,
        Back = 7,
    }
}
