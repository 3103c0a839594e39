// Part of the small replacement for the menu library (NativeUI): the menu rows.
using System.Collections.Generic;
using System.Drawing;
using GTA;
using Font = GTA.Font;
using Colors = ((System.Drawing.Color, System.Drawing.Color), (System.Drawing.Color, System.Drawing.Color));
using Fonts = ((GTA.Font, GTA.Font), (GTA.Font, GTA.Font));

namespace NativeUI
{
    /// <summary>
    /// A row of a menu. Each colour/font field holds ((selected, normal) when enabled, (selected, normal) when disabled).
    /// </summary>
    public abstract class Item
    {
        internal static readonly Font DefaultFont = new Font("Arial", 26f, FontScaling.FontSize, false, false);

        protected Item(Menu menu, string title, string description, bool enabled)
        {
            TitleText = title;
            DescriptionText = description;
            IsEnabled = enabled;
            if (menu != null) menu.Add(this);
        }

        public string TitleText { get; set; }
        public string DescriptionText { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsSelected { get; internal set; }

        public Colors TitleBackColors { get; set; } = ((Color.White, Color.FromArgb(180, 0, 0, 0)), (Color.White, Color.FromArgb(180, 0, 0, 0)));
        public Colors TitleTextColors { get; set; } = ((Color.Black, Color.White), (Color.Gray, Color.Gray));
        public Fonts TitleTextFonts { get; set; } = ((DefaultFont, DefaultFont), (DefaultFont, DefaultFont));
        public Colors DescriptionBackColors { get; set; } = ((Color.Black, Color.Black), (Color.Black, Color.Black));
        public Colors DescriptionTextColors { get; set; } = ((Color.White, Color.White), (Color.White, Color.White));
        public Fonts DescriptionTextFonts { get; set; } = ((DefaultFont, DefaultFont), (DefaultFont, DefaultFont));
        public Colors DescriptionLineColors { get; set; } = ((Color.White, Color.White), (Color.White, Color.White));

        internal EventHandler.ClickEventHandler Click;

        /// <summary>The value of a state field for this row as it is now.</summary>
        internal T Pick<T>(((T, T), (T, T)) states)
        {
            var pair = IsEnabled ? states.Item1 : states.Item2;
            return IsSelected ? pair.Item1 : pair.Item2;
        }

        internal void Draw(GraphicsEventArgs e, PointF position, SizeF size)
        {
            DrawItem(e, position, size);
        }

        /// <summary>Draws the row: back colour, title, and the value of a check box, list or slider.</summary>
        protected virtual void DrawItem(GraphicsEventArgs e, PointF position, SizeF size)
        {
            var g = e.Graphics;
            Color ink = Pick(TitleTextColors);
            Font font = Pick(TitleTextFonts);
            g.DrawRectangle(new RectangleF(position, size), Pick(TitleBackColors));
            g.DrawText(TitleText ?? "", new RectangleF(position.X + 11f, position.Y + 5f, size.Width - 22f, 30f),
                TextAlignment.Left, ink, font);

            string value = null;
            var check = this as CheckBox;
            var list = this as List;
            var slider = this as Slider;
            if (check != null) value = check.IsChecked ? "On" : "Off";
            if (list != null && list.ItemList.Count > 0)
                value = "< " + list.ItemList[System.Math.Min(System.Math.Max(list.SelectedIndex, 0), list.ItemList.Count - 1)] + " >";
            if (slider != null)
            {
                // A 120 x 8 track at the right end, filled up to the value, with the value left of it.
                var track = new RectangleF(position.X + size.Width - 131f, position.Y + size.Height / 2f - 4f, 120f, 8f);
                float share = slider.Maximum > slider.Minimum
                    ? (float)(slider.CurrentValue - slider.Minimum) / (slider.Maximum - slider.Minimum) : 0f;
                g.DrawRectangle(track, Pick(slider.SliderBackColors));
                g.DrawRectangle(new RectangleF(track.X, track.Y, track.Width * share, track.Height), Pick(slider.SliderForeColors));
                g.DrawText(slider.CurrentValue.ToString(), new RectangleF(position.X + 11f, position.Y + 5f, size.Width - 152f, 30f),
                    TextAlignment.Right, ink, font);
            }
            if (value != null)
                g.DrawText(value, new RectangleF(position.X + 11f, position.Y + 5f, size.Width - 22f, 30f),
                    TextAlignment.Right, ink, font);
        }

        public class Button : Item
        {
            public Button(Menu menu, string title, string description, bool enabled)
                : this(menu, title, description, enabled, null, null) { }

            public Button(Menu menu, string title, string description, bool enabled, EventHandler.ClickEventHandler click)
                : this(menu, title, description, enabled, null, click) { }

            public Button(Menu menu, string title, string description, bool enabled, Menu nestedMenu)
                : this(menu, title, description, enabled, nestedMenu, null) { }

            public Button(Menu menu, string title, string description, bool enabled, Menu nestedMenu, EventHandler.ClickEventHandler click)
                : base(menu, title, description, enabled)
            {
                NestedMenu = nestedMenu;
                Click = click;
            }

            public Menu NestedMenu { get; }

            public void PerformClick()
            {
                if (Click != null) Click();
            }
        }

        public sealed class CheckBox : Item
        {
            private readonly EventHandler.CheckedChangedEventHandler _checkedChanged;

            public CheckBox(Menu menu, string title, string description, bool isChecked, bool enabled,
                EventHandler.CheckedChangedEventHandler checkedChanged)
                : base(menu, title, description, enabled)
            {
                IsChecked = isChecked;
                _checkedChanged = checkedChanged;
            }

            /// <summary>Setting it raises nothing; CheckedChangedRaiser does.</summary>
            public bool IsChecked { get; set; }

            public void CheckedChangedRaiser()
            {
                if (_checkedChanged != null) _checkedChanged(IsChecked);
            }
        }

        public class List : Item
        {
            private readonly EventHandler.SelectedIndexChangedEventHandler IndexChanged;

            public List(Menu menu, string title, string description, List<string> itemList, bool enabled,
                EventHandler.ClickEventHandler click, EventHandler.SelectedIndexChangedEventHandler selectedIndexChanged)
                : base(menu, title, description, enabled)
            {
                ItemList = itemList;
                Click = click;
                IndexChanged = selectedIndexChanged;
            }

            public List<string> ItemList { get; }

            /// <summary>Setting it raises nothing and keeps the value as given; SelectedIndexChangedRaiser raises.</summary>
            public int SelectedIndex { get; set; }

            /// <summary>Kept for the mod; Left/Right always wrap.</summary>
            public bool InfiniteScroll { get; set; }

            public void PerformClick()
            {
                if (Click != null) Click();
            }

            public void SelectedIndexChangedRaiser()
            {
                if (IndexChanged != null) IndexChanged(SelectedIndex);
            }
        }

        public sealed class Slider : Item
        {
            internal readonly EventHandler.SelectedIndexChangedEventHandler ValueChanged;

            public Slider(Menu menu, string title, string description, int minimum, int maximum, int value, bool enabled,
                EventHandler.ClickEventHandler click, EventHandler.SelectedIndexChangedEventHandler valueChanged)
                : base(menu, title, description, enabled)
            {
                Minimum = minimum;
                Maximum = maximum;
                CurrentValue = value;
                Click = click;
                ValueChanged = valueChanged;
            }

            internal int Minimum { get; }
            internal int Maximum { get; }

            /// <summary>Setting it raises nothing.</summary>
            public int CurrentValue { get; set; }

            public Colors SliderBackColors { get; set; } = ((Color.Gray, Color.Gray), (Color.Gray, Color.Gray));
            public Colors SliderForeColors { get; set; } = ((Color.White, Color.White), (Color.White, Color.White));
        }
    }
}
