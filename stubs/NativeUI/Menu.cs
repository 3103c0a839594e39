// Part of the small replacement for the menu library (NativeUI): menus, keys and drawing.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GTA;

namespace NativeUI
{
    /// <summary>
    /// A menu belongs to its script; one menu per script is open at a time. The library answers the
    /// script's KeyDown and PerFrameDrawing itself.
    /// </summary>
    public class Menu
    {
        private const int VisibleRows = 10;
        private const float Width = 432f;
        private const float RowHeight = 38f;

        private static readonly Dictionary<Script, Menu> OpenMenus = new Dictionary<Script, Menu>();
        private static readonly List<Menu> AllMenus = new List<Menu>();
        private static readonly HashSet<Script> Hooked = new HashSet<Script>();

        private readonly Script _script;
        private int _top;

        public Menu(Script script, string title, string description)
        {
            _script = script;
            TitleText = title;
            DescriptionText = description;
            AllMenus.Add(this);
            if (Hooked.Add(script))
            {
                script.KeyDown += (sender, e) => { Menu open = GetCurrentMenu(script); if (open != null) open.OnKey(e.Key); };
                script.PerFrameDrawing += (sender, e) => { Menu open = GetCurrentMenu(script); if (open != null) open.Draw(e); };
            }
        }

        public List<Item> Items { get; } = new List<Item>();
        public int SelectedIndex { get; private set; }

        public string TitleText { get; set; }
        /// <summary>The subtitle, shown in the strip above the rows.</summary>
        public string DescriptionText { get; set; }
        public bool ShowTitle { get; set; } = true;
        public PointF Offset { get; set; }
        public bool CanControlCharacter { get; set; }
        public bool EnableMenuSounds { get; set; }

        public Keys UpKey { get; set; } = Keys.Up;
        public Keys DownKey { get; set; } = Keys.Down;
        public Keys LeftKey { get; set; } = Keys.Left;
        public Keys RightKey { get; set; } = Keys.Right;
        public Keys AcceptKey { get; set; } = Keys.Enter;
        public Keys BackKey { get; set; } = Keys.Back;

        public Color DescriptionBackColor { get; set; } = Color.Black;
        public Color DescriptionTextColor { get; set; } = Color.White;
        public GTA.Font DescriptionTextFont { get; set; } = Item.DefaultFont;
        public Color SelectedIndexTextColor { get; set; } = Color.White;
        public GTA.Font SelectedIndexTextFont { get; set; } = Item.DefaultFont;
        public Color NoItemsBackColor { get; set; } = Color.FromArgb(180, 0, 0, 0);
        public Color NoItemsTextColor { get; set; } = Color.White;
        public GTA.Font NoItemsTextFont { get; set; } = Item.DefaultFont;
        public Color ArrowsUpDownBackColor { get; set; } = Color.FromArgb(180, 0, 0, 0);

        public static void Show(Menu menu)
        {
            OpenMenus[menu._script] = menu;
            menu.SelectedIndex = 0;
            menu._top = 0;
        }

        /// <summary>Closes the open menus.</summary>
        public static void Hide()
        {
            OpenMenus.Clear();
        }

        public static bool IsAnyMenuOpen(Script script)
        {
            return OpenMenus.ContainsKey(script);
        }

        public static Menu GetCurrentMenu(Script script)
        {
            Menu menu;
            return OpenMenus.TryGetValue(script, out menu) ? menu : null;
        }

        public void Add(Item item)
        {
            Items.Add(item);
        }

        public void RemoveAt(int index)
        {
            Items.RemoveAt(index);
            if (SelectedIndex >= Items.Count) SelectedIndex = System.Math.Max(0, Items.Count - 1);
        }

        private void OnKey(Keys key)
        {
            if (key == Keys.None) return;
            int count = Items.Count;
            if (key == UpKey) { if (count > 0) SelectedIndex = (SelectedIndex + count - 1) % count; return; }
            if (key == DownKey) { if (count > 0) SelectedIndex = (SelectedIndex + 1) % count; return; }
            if (key == BackKey) { Back(); return; }

            Item item = SelectedIndex < count ? Items[SelectedIndex] : null;
            if (item == null || !item.IsEnabled) return;
            if (key == LeftKey || key == RightKey) Step(item, key == RightKey ? 1 : -1);
            else if (key == AcceptKey) Accept(item);
        }

        private static void Step(Item item, int step)
        {
            var list = item as Item.List;
            var slider = item as Item.Slider;
            if (list != null && list.ItemList.Count > 0)
            {
                int n = list.ItemList.Count;
                list.SelectedIndex = ((list.SelectedIndex + step) % n + n) % n;
                list.SelectedIndexChangedRaiser();
            }
            else if (slider != null)
            {
                int value = System.Math.Min(slider.Maximum, System.Math.Max(slider.Minimum, slider.CurrentValue + step));
                if (value == slider.CurrentValue) return;
                slider.CurrentValue = value;
                if (slider.ValueChanged != null) slider.ValueChanged(value);
            }
        }

        private static void Accept(Item item)
        {
            var button = item as Item.Button;
            var check = item as Item.CheckBox;
            var list = item as Item.List;
            if (button != null)
            {
                button.PerformClick();
                if (button.NestedMenu != null) Show(button.NestedMenu);
            }
            else if (check != null)
            {
                check.IsChecked = !check.IsChecked;
                check.CheckedChangedRaiser();
            }
            else if (list != null)
            {
                // An empty list has nothing to act on.
                if (list.ItemList.Count > 0) list.PerformClick();
            }
            else if (item.Click != null) item.Click();
        }

        /// <summary>Shows the menu whose button nests this one, with that button selected.</summary>
        private void Back()
        {
            foreach (Menu parent in AllMenus)
            {
                if (parent._script != _script) continue;
                for (int i = 0; i < parent.Items.Count; i++)
                {
                    var button = parent.Items[i] as Item.Button;
                    if (button == null || button.NestedMenu != this) continue;
                    Show(parent);
                    parent.SelectedIndex = i;
                    return;
                }
            }
        }

        private void Draw(GraphicsEventArgs e)
        {
            GTA.Graphics g = e.Graphics;
            g.Scaling = FontScaling.FontSize;
            float x = 30f + Offset.X, y = 18f + Offset.Y;
            int count = Items.Count;

            if (ShowTitle)
            {
                g.DrawRectangle(new RectangleF(x, y, Width, 108f), Color.FromArgb(230, 20, 20, 20));
                g.DrawText(TitleText ?? "", new RectangleF(x, y + 35f, Width, 38f), TextAlignment.Center, Color.White, Item.DefaultFont);
                y += 108f;
            }

            // The subtitle strip with "i / n".
            g.DrawRectangle(new RectangleF(x, y, Width, RowHeight), DescriptionBackColor);
            g.DrawText(DescriptionText ?? "", new RectangleF(x + 11f, y + 5f, 300f, 30f), TextAlignment.Left, DescriptionTextColor, DescriptionTextFont);
            g.DrawText((count == 0 ? 0 : SelectedIndex + 1) + " / " + count, new RectangleF(x + 11f, y + 5f, Width - 22f, 30f),
                TextAlignment.Right, SelectedIndexTextColor, SelectedIndexTextFont);
            y += RowHeight;

            if (count == 0)
            {
                g.DrawRectangle(new RectangleF(x, y, Width, RowHeight), NoItemsBackColor);
                g.DrawText("No items", new RectangleF(x + 11f, y + 5f, Width - 22f, 30f), TextAlignment.Left, NoItemsTextColor, NoItemsTextFont);
                return;
            }

            // The window of rows follows the selection.
            if (SelectedIndex < _top) _top = SelectedIndex;
            if (SelectedIndex >= _top + VisibleRows) _top = SelectedIndex - VisibleRows + 1;
            _top = System.Math.Max(0, System.Math.Min(_top, count - VisibleRows));
            for (int i = 0; i < count; i++) Items[i].IsSelected = i == SelectedIndex;
            for (int i = _top; i < count && i < _top + VisibleRows; i++)
            {
                Items[i].Draw(e, new PointF(x, y), new SizeF(Width, RowHeight));
                y += RowHeight;
            }
            if (count > VisibleRows)
            {
                g.DrawRectangle(new RectangleF(x, y, Width, 24f), ArrowsUpDownBackColor);
                y += 24f;
            }

            // The selected row's description below.
            Item selected = Items[SelectedIndex];
            if (string.IsNullOrEmpty(selected.DescriptionText)) return;
            int lines = selected.DescriptionText.Split('\n').Length;
            g.DrawRectangle(new RectangleF(x, y, Width, 3f), selected.Pick(selected.DescriptionLineColors));
            g.DrawRectangle(new RectangleF(x, y + 3f, Width, lines * 26f + 10f), selected.Pick(selected.DescriptionBackColors));
            g.DrawText(selected.DescriptionText, new RectangleF(x + 11f, y + 8f, Width - 22f, lines * 26f),
                TextAlignment.Left, selected.Pick(selected.DescriptionTextColors), selected.Pick(selected.DescriptionTextFonts));
        }
    }
}
