using GTA;
using NativeUI;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Features;
using JalraNix.IVVaultMenu.Localization;

namespace JalraNix.IVVaultMenu.Menus
{
    /// <summary>
    /// Outfit choices: one page per clothing slot, grouped under <b>Appearance</b>.
    ///
    /// The row and list for each slot are created once and only changed after that; the
    /// menu shows only the slots the player's catalogue has.
    /// </summary>
    internal sealed class ClothingMenu
    {
        /// <summary>The items behind this menu, which the host swaps in as it is used.</summary>
        public readonly Menu Root;
        private readonly ClothingFeatures _clothing;
        private readonly Item.Button _empty;
        private readonly Item.Button _reset;
        private bool _updating;

        /// <summary>Builds the structure, which for now does not depend on the player's body type.</summary>
        public ClothingMenu(
            MenuBuilder ui,
            Menu appearance,
            ClothingFeatures clothing)
        {
            _clothing = clothing;
            Root = ui.NewMenu("player.clothing");
            // Entering the clothing page passes true, so a newly read catalogue rebuilds the rows
            // there.
            ui.Section(appearance, Root, "player.clothing", "player.clothing.desc", () => Refresh(true), true);

            foreach (var slot in ClothingSlot.Components)
            {
                // Each slot's page and lists are made once here. Rebuild only adds or removes
                // these same objects later.
                var row = new ClothingPartRow { Slot = slot, Menu = ui.NewMenu(slot.Key) };
                row.Button = ui.Section(
                    Root, row.Menu, slot.Key, "clothing.part.desc", () => RefreshPart(row), false);

                // Placeholders until the player's catalogue has been read.
                row.Style = ui.ValueList(row.Menu, "clothing.style", "clothing.style.desc", Placeholder(), index => OnStyle(row, index));
                // A single one-of-one entry stands in until ShowPart fills the lists with real
                // values.
                row.Texture = ui.ValueList(row.Menu, "clothing.texture", "clothing.texture.desc", Placeholder(), index => OnTexture(row, index));
                _parts.Add(row);
            }

            foreach (var slot in ClothingSlot.Props)
            {
                var row = new ClothingPropRow { Slot = slot };
                // A prop list starts with just the "none" entry. Its real values come from
                // ShowProp.
                row.List = ui.ValueList(Root, slot.Key, slot.Key + ".desc", new System.Collections.Generic.List<string> { Strings.T("clothing.none") }, index => OnProp(row, index));
                _props.Add(row);
            }

            _empty = ui.Note(Root, "clothing.empty");
            _reset = ui.Button(Root, "player.clothing.reset", Reset);

            // When the menu is relabelled, the values shown here are rebuilt as well, so they
            // are in the same language as the rest of the menu.
            ui.OnRelabel(() =>
            {
                // While a rebuild is pending, the rows may not match the catalogue, so values wait
                // for the next Refresh(true).
                Ped me = GameHelpers.PlayerPed();
                if (me != null && !_rebuildPending)
                {
                    ShowValues(me);
                }
            });
        }

        /// <summary>Reads the player's catalogue, then redraws the menu.</summary>
        public void Refresh(bool structure)
        {
            Ped me = GameHelpers.PlayerPed();
            // Without a player nothing is read, and a pending rebuild stays pending.
            if (me == null)
            {
                return;
            }

            // A newly read catalogue means the rows have to be rebuilt.
            if (_clothing.Load(me))
            {
                // A true result from Load means a new catalogue was read. Its rows must be rebuilt
                // before they are shown.
                _rebuildPending = true;
            }

            // The rows are only rebuilt when the structure is asked for; otherwise only the
            // values are shown again.
            if (_rebuildPending && structure)
            {
                Rebuild();
                _rebuildPending = false;
            }

            ShowValues(me);
        }

        private void Rebuild()
        {
            // Items are removed from the end until the page is empty, then added back in a fixed
            // order: parts, props, the empty note, reset.
            while (Root.Items.Count > 0)
            {
                Root.RemoveAt(Root.Items.Count - 1);
            }

            bool any = false;
            foreach (var row in _parts)
            {
                if (_clothing.Has(row.Slot))
                {
                    Root.Add(row.Button);
                    any = true;
                }
            }

            foreach (var row in _props)
            {
                if (_clothing.Has(row.Slot))
                {
                    Root.Add(row.List);
                    any = true;
                }
            }

            if (!any)
            {
                // The note appears only when the catalogue has none of the slots.
                Root.Add(_empty);
            }

            // Reset is always present and always last.
            Root.Add(_reset);
        }

        private void ShowValues(Ped me)
        {
            foreach (var row in _parts)
            {
                if (_clothing.Has(row.Slot))
                {
                    ShowPart(me, row);
                }
            }

            foreach (var row in _props)
            {
                if (_clothing.Has(row.Slot))
                {
                    ShowProp(me, row);
                }
            }
        }

        /// <summary>Entering a part's menu shows it as the player is using it.</summary>
        private void RefreshPart(ClothingPartRow row)
        {
            Ped me = GameHelpers.PlayerPed();
            if (me != null)
            {
                ShowPart(me, row);
            }
        }

        private void ShowPart(Ped me, ClothingPartRow row)
        {
            ClothingChoices choices = _clothing.Part(row.Slot.Id);
            // A slot with no styles keeps whatever its lists showed before.
            if (choices == null || choices.Styles.Count == 0)
            {
                return;
            }

            int style;
            int texture;
            _clothing.Current(me, row.Slot.Id, out style, out texture);

            // _updating makes OnStyle and OnTexture ignore the selection changes SetValues causes,
            // so a redraw does not re-apply clothing.
            _updating = true;
            try
            {
                SetValues(row.Style, Counted(choices.Styles.Count), style);
                SetValues(row.Texture, Counted(choices.Styles[style].Textures.Count), texture);
            }
            finally
            {
                _updating = false;
            }

            // Remembered apart from what the lists show, so that changing a style is
            // noticed even when the one worn does not have that texture.
            row.LastStyle = style;
            row.LastTexture = texture;
        }

        private void ShowProp(Ped me, ClothingPropRow row)
        {
            int count = _clothing.PropCount(row.Slot.Id);
            int worn = _clothing.CurrentProp(me, row.Slot.Id);

            _updating = true;
            try
            {
                // Index 0 is "none", so the worn index lines up with the list. For example, 3
                // props give 4 entries.
                SetValues(row.List, PropValues(count), worn);
            }
            finally
            {
                _updating = false;
            }

            row.Last = worn;
        }

        private void OnStyle(ClothingPartRow row, int index)
        {
            // Ignores redraws, and reselection of the style already applied.
            if (_updating || index == row.LastStyle)
            {
                return;
            }

            Ped me = GameHelpers.PlayerPed();
            ClothingChoices choices = _clothing.Part(row.Slot.Id);
            if (me == null || choices == null || choices.Styles.Count == 0)
            {
                return;
            }

            // Brings the index into the range of styles before it is applied.
            int style = ClothingChoices.Wrap(index, choices.Styles.Count);
            if (!_clothing.Apply(me, row.Slot.Id, style, 0, true))
            {
                // On failure LastStyle is left alone, so picking the same entry again retries.
                return;
            }

            row.LastStyle = style;
            _updating = true;
            try
            {
                // The new style's textures replace the old ones, and the first texture is selected
                // to match the 0 just applied.
                SetValues(row.Texture, Counted(choices.Styles[style].Textures.Count), 0);
            }
            finally
            {
                _updating = false;
            }

            row.LastTexture = 0;
        }

        private void OnTexture(ClothingPartRow row, int index)
        {
            if (_updating || index == row.LastTexture)
            {
                return;
            }

            Ped me = GameHelpers.PlayerPed();
            // LastStyle below 0 means this part has not been shown yet, so there is no style to
            // pair the texture with.
            if (me == null || row.LastStyle < 0)
            {
                return;
            }

            if (_clothing.Apply(me, row.Slot.Id, row.LastStyle, index, false))
            {
                // Only a successful apply moves LastTexture.
                row.LastTexture = index;
            }
        }

        private void OnProp(ClothingPropRow row, int index)
        {
            if (_updating || index == row.Last)
            {
                return;
            }

            Ped me = GameHelpers.PlayerPed();
            if (me == null)
            {
                return;
            }

            // Last is updated whatever ApplyProp does.
            _clothing.ApplyProp(me, row.Slot.Id, index);
            row.Last = index;
        }

        private void Reset()
        {
            _clothing.ResetOutfit();
            Refresh(false);
        }

        /// <summary>
        /// Puts the values in and then selects one. The selection is moved to the first value
        /// before the values are replaced, then set to the wanted one within the new range.
        /// </summary>
        private static void SetValues(Item.List list, System.Collections.Generic.List<string> values, int selected)
        {
            // Moving the selection to 0 first keeps it in range while the list shrinks. For
            // example, entry 5 selected with a new list of 3.
            list.SelectedIndex = 0;
            ListValues.Replace(list.ItemList, values);
            // The wanted index is clamped to the new list's length.
            list.SelectedIndex = MenuBuilder.Clamp(selected, list.ItemList.Count);
        }

        /// <summary>One entry for each value, counted from 1.</summary>
        private static System.Collections.Generic.List<string> Counted(int count)
        {
            var values = new System.Collections.Generic.List<string>(count);
            // Counted(3) gives three entries numbered 1, 2 and 3, each also naming 3. Counted(0)
            // gives an empty list.
            for (int i = 1; i <= count; i++)
            {
                values.Add(Strings.T("clothing.value", Strings.Number(i), Strings.Number(count)));
            }

            return values;
        }

        private static System.Collections.Generic.List<string> PropValues(int count)
        {
            // PropValues(2) gives three entries: "none", then 1 and 2.
            var values = new System.Collections.Generic.List<string> { Strings.T("clothing.none") };
            values.AddRange(Counted(count));
            return values;
        }

        private static System.Collections.Generic.List<string> Placeholder()
        {
            return new System.Collections.Generic.List<string> { Strings.T("clothing.value", Strings.Number(1), Strings.Number(1)) };
        }

        private readonly System.Collections.Generic.List<ClothingPartRow> _parts = new System.Collections.Generic.List<ClothingPartRow>();
        private readonly System.Collections.Generic.List<ClothingPropRow> _props = new System.Collections.Generic.List<ClothingPropRow>();

        // Set while the rows have to be rebuilt from the catalogue.
        private bool _rebuildPending = true;
    }

    /// <summary>One wearable part: its page and the two lists on it.</summary>
    internal sealed class ClothingPartRow
    {
        public ClothingSlot Slot;
        public Item.Button Button;
        public NativeUI.Menu Menu;
        public Item.List Style;
        public Item.List Texture;

        // The values these lists last showed, so that a change can be told from a redraw.
        // -1 until the catalogue has been read.
        public int LastStyle = -1;
        public int LastTexture = -1;
    }

    /// <summary>One accessory slot and its list.</summary>
    internal sealed class ClothingPropRow
    {
        public ClothingSlot Slot;
        public Item.List List;
        /// <summary>
        /// -1 is never a list index, so the first real selection is always applied.
        /// </summary>
        public int Last = -1;
    }
}
