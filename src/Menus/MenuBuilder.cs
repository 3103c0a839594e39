/*
 * Builds this mod's NativeUI menus and rows from localization keys, and keeps the state that lets
 * them be relabelled and favorited later. Each builder sets texts and style right away and also
 * appends an action to one shared relabel list, so RelabelAll can reapply every text, style and
 * list value in creation order after a language change. Builders that call Register also record
 * the row in three maps keyed by its title key. Those maps drive the star marks, the descriptions
 * and FavoriteRules. Owned, child and read-only menus are tracked in sets that callers query by
 * menu. Row handlers run through Safe, so an exception is logged and toasted rather than thrown
 * out of the click.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using JalraNix.IVVaultMenu.Config;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Localization;
using GTA;
using NativeUI;
using ClickHandler = NativeUI.EventHandler.ClickEventHandler;
using IndexHandler = NativeUI.EventHandler.SelectedIndexChangedEventHandler;
using CheckedHandler = NativeUI.EventHandler.CheckedChangedEventHandler;

namespace JalraNix.IVVaultMenu.Menus
{
    /// <summary>Builders and key bindings shared by the menu screens.</summary>
    internal sealed class MenuBuilder
    {
        /// <summary>
        /// The navigation keys SetNavigationKeys puts on every menu it enables: the arrow keys
        /// move, Return accepts and Back goes back.
        /// </summary>
        public const Keys UpKey = Keys.Up;
        public const Keys DownKey = Keys.Down;
        public const Keys LeftKey = Keys.Left;
        public const Keys RightKey = Keys.Right;
        public const Keys AcceptKey = Keys.Return;
        public const Keys BackKey = Keys.Back;

        /// <summary>
        /// Only stores the script, settings and toast; no menu exists until a builder method is
        /// called.
        /// </summary>
        public MenuBuilder(GTA.Script script, MenuSettings settings, Toast toast)
        {
            _script = script;
            _settings = settings;
            _toast = toast;
        }

        /// <summary>
        /// Filled by Cheat, one entry per cheat row, in creation order.
        /// </summary>
        public CheatToggles Cheats { get { return _cheats; } }

        /// <summary>The id a favorites row uses, keyed by the item. Null for any other item.</summary>
        public string IdOf(Item item) { string id; return item != null && _ids.TryGetValue(item, out id) ? id : null; }

        /// <summary>The item behind a row id, so a row that lost its menu can find its way back.</summary>
        public Item ItemOf(string id) { Item item; return id != null && _byId.TryGetValue(id, out item) ? item : null; }

        /// <summary>What kind of row this is, for deciding what a favoriting shortcut may do to it.</summary>
        public static MenuItemKind KindOf(Item item)
        {
            // The first type test that matches decides the kind, so the order of these checks
            // matters if one item type derives from another; anything unmatched is None.
            if (item is Item.CheckBox) return MenuItemKind.CheckBox;
            if (item is Item.List) return MenuItemKind.List;
            if (item is Item.Slider) return MenuItemKind.Slider;
            if (item is Item.Button) return MenuItemKind.Button;
            return MenuItemKind.None;
        }

        /// <summary>What a control pressed on an item does. See FavoriteRules.</summary>
        public FavoriteAction ActionOf(Item item)
        {
            // A null item is answered here, before KindOf or the dictionary lookups below run.
            if (item == null) return FavoriteAction.None;
            Item.Button button = item as Item.Button;
            // FavoriteRules gets the row kind and three flags: whether a button opens a nested
            // menu, whether the row has a direct spawn, and whether it only acts in its own menu.
            return FavoriteRules.Resolve(KindOf(item),
                button != null && button.NestedMenu != null,
                _directSpawns.ContainsKey(item),
                _onlyInOwnMenu.Contains(item));
        }

        /// <summary>The spawn a list row calls directly, or null for a row without one.</summary>
        public Action<int> DirectSpawnOf(Item item)
        {
            // Yields null for a null item or any row that never went through SpawnFromFavorites.
            Action<int> spawn;
            return item != null && _directSpawns.TryGetValue(item, out spawn) ? spawn : null;
        }

        /// <summary>
        ///     Lets a VALUES choice be favorited: its row spawns the highlighted vehicle, and the
        ///     record replays that by indexing the same list.
        /// </summary>
        public void SpawnFromFavorites(Item.List item, Action<int> spawn)
        {
            // Puts the row in both sets that ActionOf consults, so the list reads as a direct
            // spawn that also belongs to its own menu.
            _onlyInOwnMenu.Add(item);
            _directSpawns[item] = spawn;
        }

        /// <summary>Registers a row for favorites. Called where the row is labelled the first time.</summary>
        private void Register(Item item, string id, string descriptionKey)
        {
            // The first row to claim an id keeps it, and a later row with the same key stays
            // unregistered. A row whose ActionOf is None at this moment is skipped, so flags added
            // after registration do not register it.
            if (_byId.ContainsKey(id) || ActionOf(item) == FavoriteAction.None) return;
            _byId[id] = item;
            _ids[item] = id;
            _descriptionKeys[item] = descriptionKey;
            // Stamps the star now, because the row already carries the plain texts that Label just
            // set.
            Mark(item);
            // This action follows the row's Label action in the relabel list, so on RelabelAll it
            // re-adds the star after the plain texts are set.
            _relabel.Add(delegate { Mark(item); });
        }

        /// <summary>Restamps every registered row's star. The language and the favorites key can change either.</summary>
        public void RefreshMarks()
        {
            // Touches only registered rows and runs none of the other relabel actions, so titles
            // and descriptions elsewhere keep their texts.
            foreach (Item item in _ids.Keys) Mark(item);
        }

        /// <summary>
        ///     A registered row's description, with its favorites hint. Null for a row that is not
        ///     registered, so the caller knows not to touch a description nothing here owns.
        /// </summary>
        public string DescriptionOf(Item item)
        {
            string id;
            // An unregistered row, or a null one, gets null instead of a description.
            if (item == null || !_ids.TryGetValue(item, out id)) return null;
            return FavoriteMark.Description(Theme.Wrap(Strings.T(_descriptionKeys[item])), Hint(id));
        }

        /// <summary>Whether a menu only shows settings.</summary>
        public bool IsReadOnly(NativeUI.Menu menu) { return menu != null && _readOnly.Contains(menu); }

        /// <summary>A new menu that only shows settings.</summary>
        public NativeUI.Menu NewReadOnlyMenu(string subtitleKey)
        {
            // Built like any other menu, so Owns and relabelling cover it too; the extra set entry
            // only marks it read-only.
            NativeUI.Menu menu = NewMenu(subtitleKey);
            _readOnly.Add(menu);
            return menu;
        }

        /// <summary>One always-on line of a read-only screen, relabelled with the rest.</summary>
        public Item.Button Line(NativeUI.Menu menu, Func<string> title, Func<string> description)
        {
            // Both functions are evaluated once for the constructor and again by apply on every
            // relabel, so they must keep returning current text.
            Item.Button line = new Item.Button(menu, title(), description(), true);
            Action apply = delegate
            {
                MenuStyle.Apply(line);
                line.TitleText = Theme.FitTitle(title());
                line.DescriptionText = Theme.Wrap(description());
            };
            // Runs once now and is stored, so the line looks the same when built and after each
            // relabel.
            apply();
            _relabel.Add(apply);
            return line;
        }

        /// <summary>Stamps a registered row's title and description with its favorite state.</summary>
        private void Mark(Item item)
        {
            // The id is also the title key, so Strings.T(id) gives the localized title. Only
            // registered rows reach this method, so the indexer finds an entry.
            string id = _ids[item];
            item.TitleText = FavoriteMark.Title(Strings.T(id), _settings.Favorites.Contains(id));
            item.DescriptionText = FavoriteMark.Description(Theme.Wrap(Strings.T(_descriptionKeys[item])), Hint(id));
        }

        private string Hint(string id)
        {
            // The hint depends on whether the id is already a favorite and on the display name of
            // the favorites key, so either change needs a RefreshMarks.
            return FavoriteMark.Hint(_settings.Favorites.Contains(id), KeyBindings.Name(_settings.FavoritesKey));
        }

        /// <summary>
        /// Linear search over every menu built through NewMenu, including read-only ones.
        /// </summary>
        public bool Owns(NativeUI.Menu menu) { return _menus.Contains(menu); }

        /// <summary>
        /// True only for menus passed as the child to a Section or MainSection overload.
        /// </summary>
        public bool HasParent(NativeUI.Menu menu) { return _children.Contains(menu); }

        public void RelabelAll()
        {
            // Actions run in the order they were added, so a later action on the same row, such as
            // a Mark or a list refresh, overrides an earlier one.
            foreach (Action action in _relabel) action();
        }

        public void OnRelabel(Action action)
        {
            _relabel.Add(action);
        }

        public NativeUI.Menu NewMenu(string subtitleKey)
        {
            // The subtitle is passed as the menu's third argument and later written to
            // DescriptionText. The title is hidden and the menu is pushed down by Banner.Height.
            // The character cannot be controlled and NativeUI's own sounds are off.
            NativeUI.Menu menu = new NativeUI.Menu(_script, Strings.T("menu.title"), Strings.T(subtitleKey))
            {
                ShowTitle = false,
                Offset = new System.Drawing.PointF(0f, Banner.Height),
                CanControlCharacter = false,
                EnableMenuSounds = false
            };
            // Turns on the navigation keys this class defines for the new menu.
            SetNavigationKeys(menu, true);
            MenuStyle.Apply(menu);
            // The subtitle key is captured, so each relabel translates it again in the current
            // language.
            _relabel.Add(delegate
            {
                MenuStyle.Apply(menu);
                menu.TitleText = Strings.T("menu.title");
                menu.DescriptionText = Strings.T(subtitleKey);
            });
            _menus.Add(menu);
            return menu;
        }

        /// <summary>
        /// Same setup as the key overload, except the subtitle function is called at creation and
        /// on every relabel.
        /// </summary>
        public NativeUI.Menu NewMenu(Func<string> subtitle)
        {
            NativeUI.Menu menu = new NativeUI.Menu(_script, Strings.T("menu.title"), subtitle())
            {
                ShowTitle = false,
                Offset = new System.Drawing.PointF(0f, Banner.Height),
                CanControlCharacter = false,
                EnableMenuSounds = false
            };
            SetNavigationKeys(menu, true);
            MenuStyle.Apply(menu);
            _relabel.Add(delegate
            {
                MenuStyle.Apply(menu);
                menu.TitleText = Strings.T("menu.title");
                menu.DescriptionText = subtitle();
            });
            _menus.Add(menu);
            return menu;
        }

        /// <summary>
        /// With on false, each key becomes Keys.None, so the menu reacts to none of them until it
        /// is called again with true.
        /// </summary>
        public static void SetNavigationKeys(NativeUI.Menu menu, bool on)
        {
            menu.UpKey = on ? UpKey : Keys.None;
            menu.DownKey = on ? DownKey : Keys.None;
            menu.LeftKey = on ? LeftKey : Keys.None;
            menu.RightKey = on ? RightKey : Keys.None;
            menu.AcceptKey = on ? AcceptKey : Keys.None;
            menu.BackKey = on ? BackKey : Keys.None;
        }

        /// <summary>
        /// Unlike the function overload, this one passes the title as it is translated, without
        /// Theme.FitTitle; only the description is wrapped.
        /// </summary>
        public static void SetTexts(Item item, string titleKey, string descriptionKey)
        {
            MenuStyle.Apply(item);
            item.TitleText = Strings.T(titleKey);
            item.DescriptionText = Theme.Wrap(Strings.T(descriptionKey));
        }

        /// <summary>
        /// Applies the texts now and queues the same call for every later RelabelAll.
        /// </summary>
        public void Label(Item item, string titleKey, string descriptionKey)
        {
            SetTexts(item, titleKey, descriptionKey);
            _relabel.Add(delegate { SetTexts(item, titleKey, descriptionKey); });
        }

        /// <summary>
        /// The description key is derived from the title key, for example "a.b" reads its
        /// description from "a.b.desc". This overload does not register the row for favorites.
        /// </summary>
        public Item.Button Section(NativeUI.Menu parent, NativeUI.Menu child, string key)
        {
            Item.Button button = new Item.Button(parent, Strings.T(key), Strings.T(key + ".desc"), true, child);
            Label(button, key, key + ".desc");
            _children.Add(child);
            return button;
        }

        /// <summary>
        /// Same as Section, but the row comes from IconButton.Create and gets icons only when an
        /// icon set is given.
        /// </summary>
        public Item.Button MainSection(NativeUI.Menu parent, NativeUI.Menu child, string key, MainMenuIcons icons)
        {
            Item.Button button = IconButton.Create(parent, Strings.T(key), Strings.T(key + ".desc"), child);
            Label(button, key, key + ".desc");
            _children.Add(child);
            if (icons != null) icons.Apply(button, key);
            return button;
        }

        /// <summary>
        /// The title function's result goes through Theme.FitTitle both now and on each relabel.
        /// </summary>
        public Item.Button Section(NativeUI.Menu parent, NativeUI.Menu child, Func<string> title, string descriptionKey)
        {
            Item.Button button = new Item.Button(parent, title(), Strings.T(descriptionKey), true, child);
            _children.Add(child);
            SetTexts(button, title, descriptionKey);
            _relabel.Add(delegate { SetTexts(button, title, descriptionKey); });
            return button;
        }

        /// <summary>
        /// Clicking runs beforeOpen through Safe, logged under the title key. Only a true favorite
        /// flag registers the row.
        /// </summary>
        public Item.Button Section(NativeUI.Menu parent, NativeUI.Menu child, string titleKey, string descriptionKey, Action beforeOpen, bool favorite)
        {
            Item.Button button = new Item.Button(parent, Strings.T(titleKey), Strings.T(descriptionKey), true, child,
                new ClickHandler(delegate { Safe(titleKey, beforeOpen); }));
            Label(button, titleKey, descriptionKey);
            _children.Add(child);
            if (favorite) Register(button, titleKey, descriptionKey);
            return button;
        }

        /// <summary>
        /// Built with an empty description that Label fills in, and a click handler that does
        /// nothing. Index changes run onChanged through Safe. Scrolling wraps past either end, and
        /// the row is not registered.
        /// </summary>
        public Item.List ValueList(NativeUI.Menu menu, string titleKey, string descriptionKey, List<string> values, Action<int> onChanged)
        {
            Item.List list = VaultList.Create(menu, Strings.T(titleKey), "", new List<string>(values),
                new ClickHandler(delegate { }),
                new IndexHandler(delegate(int index) { Safe(titleKey, delegate { onChanged(index); }); }));
            list.InfiniteScroll = true;
            Label(list, titleKey, descriptionKey);
            return list;
        }

        /// <summary>
        /// Errors from onClick are logged under the description key, and this row is never
        /// registered for favorites.
        /// </summary>
        public Item.Button Button(NativeUI.Menu menu, Func<string> title, string descriptionKey, Action onClick)
        {
            Item.Button button = new Item.Button(menu, title(), Strings.T(descriptionKey), true,
                new ClickHandler(delegate { Safe(descriptionKey, onClick); }));
            SetTexts(button, title, descriptionKey);
            _relabel.Add(delegate { SetTexts(button, title, descriptionKey); });
            return button;
        }

        /// <summary>
        /// The function overload of SetTexts: the title is fitted, while the description is
        /// translated and wrapped as in the key overload.
        /// </summary>
        public static void SetTexts(Item item, Func<string> title, string descriptionKey)
        {
            MenuStyle.Apply(item);
            item.TitleText = Theme.FitTitle(title());
            item.DescriptionText = Theme.Wrap(Strings.T(descriptionKey));
        }

        /// <summary>
        /// A disabled row whose constructor flag is false; it has no handler and is not registered.
        /// </summary>
        public Item.Button Note(NativeUI.Menu menu, string key)
        {
            Item.Button note = new Item.Button(menu, Strings.T(key), Strings.T(key + ".desc"), false);
            Label(note, key, key + ".desc");
            return note;
        }

        /// <summary>
        /// The key and its ".desc" key name the row, and Register adds it to favorites when
        /// FavoriteRules allows.
        /// </summary>
        public Item.Button Button(NativeUI.Menu menu, string key, Action onClick)
        {
            Item.Button button = new Item.Button(menu, Strings.T(key), Strings.T(key + ".desc"), true,
                new ClickHandler(delegate { Safe(key, onClick); }));
            Label(button, key, key + ".desc");
            Register(button, key, key + ".desc");
            return button;
        }

        /// <summary>
        /// Marked as acting only in its own menu but never registered, so it gets no id, no star
        /// and no favorites hint.
        /// </summary>
        public Item.Button LocalButton(NativeUI.Menu menu, string key, Action onClick)
        {
            Item.Button button = new Item.Button(menu, Strings.T(key), Strings.T(key + ".desc"), true,
                new ClickHandler(delegate { Safe(key, onClick); }));
            Label(button, key, key + ".desc");
            _onlyInOwnMenu.Add(button);
            return button;
        }

        /// <summary>
        /// Like the key overload, but with separate title and description keys; the title key
        /// becomes the favorites id.
        /// </summary>
        public Item.Button Button(NativeUI.Menu menu, string titleKey, string descriptionKey, Action onClick)
        {
            Item.Button button = new Item.Button(menu, Strings.T(titleKey), Strings.T(descriptionKey), true,
                new ClickHandler(delegate { Safe(titleKey, onClick); }));
            Label(button, titleKey, descriptionKey);
            Register(button, titleKey, descriptionKey);
            return button;
        }

        /// <summary>
        /// Starts unchecked. Each change runs onChanged inside Safe, and the toggle is registered
        /// under its key.
        /// </summary>
        public Item.CheckBox Toggle(NativeUI.Menu menu, string key, Action<bool> onChanged)
        {
            Item.CheckBox toggle = new Item.CheckBox(menu, Strings.T(key), Strings.T(key + ".desc"), false, true,
                new CheckedHandler(delegate(bool isChecked) { Safe(key, delegate { onChanged(isChecked); }); }));
            Label(toggle, key, key + ".desc");
            Register(toggle, key, key + ".desc");
            return toggle;
        }

        /// <summary>
        /// The handler assigns the value, saves settings and then calls the optional after action.
        /// IsChecked is set to initial only after the toggle exists.
        /// </summary>
        public Item.CheckBox SettingToggle(NativeUI.Menu menu, string key, bool initial, Action<bool> assign, Action<bool> after = null)
        {
            Item.CheckBox toggle = Toggle(menu, key, delegate(bool on)
            {
                assign(on);
                _settings.Save();
                if (after != null) after(on);
            });
            toggle.IsChecked = initial;
            return toggle;
        }

        /// <summary>
        /// The toggle's handler captures cheat, whose Item is set once Toggle returns. A change
        /// sets the value, applies it, saves only if settings remember cheats, maybe toasts, then
        /// logs.
        /// </summary>
        public CheatToggle Cheat(NativeUI.Menu menu, string key, Func<bool> get, Action<bool> set, Action<bool> apply, string onToast, string offToast, Func<string> toastArg = null)
        {
            CheatToggle cheat = new CheatToggle { Key = key, Get = get, Set = set, Apply = apply };
            cheat.Item = Toggle(menu, key, delegate(bool on)
            {
                cheat.Set(on);
                cheat.Apply(on);
                _settings.SaveIfRemembering();
                // Switching on always shows a toast for the default duration. Switching off shows one only when
                // an off message was given.
                if (on || offToast != null)
                {
                    // The toast text is formatted with toastArg's value when one was given,
                    // otherwise the key is translated alone.
                    string toastKey = on ? onToast : offToast;
                    _toast.Show(toastArg != null ? Strings.T(toastKey, toastArg()) : Strings.T(toastKey), Toast.DefaultDuration);
                }
                Log.Write(key + " " + (on ? "on" : "off"));
            });
            _cheats.Add(cheat);
            return cheat;
        }

        /// <summary>
        /// The entries are read once to build the list and again on every relabel. The description
        /// key defaults to key plus ".desc", and click and change handlers are optional.
        /// </summary>
        public Item.List TextList(NativeUI.Menu menu, string key, Func<List<string>> entries, Action onClick = null, Action<int> onChange = null, string descriptionKey = null)
        {
            Item.List list = VaultList.Create(menu, Strings.T(key), "", new List<string>(entries()),
                new ClickHandler(delegate
                {
                    if (onClick != null) Safe(key, onClick);
                }),
                new IndexHandler(delegate(int index)
                {
                    if (onChange != null) Safe(key, delegate { onChange(index); });
                }));
            Label(list, key, descriptionKey ?? key + ".desc");
            _relabel.Add(delegate
            {
                // A failed replacement leaves the current values in place and only logs the key.
                if (!ListValues.Replace(list.ItemList, entries())) Log.Write("No values for list " + key);
            });
            Register(list, key, descriptionKey ?? key + ".desc");
            return list;
        }

        /// <summary>
        /// Has no click handler, and slider changes run onChanged through Safe. The slider is
        /// labelled but not registered for favorites.
        /// </summary>
        public Item.Slider Slider(NativeUI.Menu menu, string key, int min, int max, int value, Action<int> onChanged)
        {
            Item.Slider slider = new Item.Slider(menu, Strings.T(key), Strings.T(key + ".desc"), min, max, value, true, (ClickHandler)null,
                new IndexHandler(delegate(int changed) { Safe(key, delegate { onChanged(changed); }); }));
            Label(slider, key, key + ".desc");
            return slider;
        }

        /// <summary>Runs a handler, logging and toasting a failure instead of letting it reach the game.</summary>
        public void Safe(string what, Action action)
        {
            // Any exception is caught and not rethrown, so a failing handler is logged under its
            // name and shown as the generic error toast.
            try
            {
                action();
            }
            catch (Exception e)
            {
                Log.Write(what + " failed: " + e.Message);
                _toast.Say("toast.error");
            }
        }

        /// <summary>
        /// Keeps an index within 0 to count minus 1, for example -2 gives 0 and 5 with count 3
        /// gives 2; with count 0, any index of 0 or above returns -1.
        /// </summary>
        public static int Clamp(int index, int count)
        {
            if (index < 0) return 0;
            if (index < count) return index;
            return count - 1;
        }

        private readonly GTA.Script _script;
        private readonly MenuSettings _settings;
        private readonly Toast _toast;
        /// <summary>
        /// Every menu built by NewMenu, as Owns reports.
        /// </summary>
        private readonly List<NativeUI.Menu> _menus = new List<NativeUI.Menu>();
        /// <summary>
        /// Menus reachable through a section row, as HasParent reports.
        /// </summary>
        private readonly HashSet<NativeUI.Menu> _children = new HashSet<NativeUI.Menu>();
        /// <summary>
        /// Grows by at least one action per labelled menu or row and is never cleared.
        /// </summary>
        private readonly List<Action> _relabel = new List<Action>();
        private readonly CheatToggles _cheats = new CheatToggles();

        /// <summary>Which rows can be favorited, and the row id a favorites file remembers.</summary>
        private readonly Dictionary<Item, string> _ids = new Dictionary<Item, string>();
        /// <summary>
        /// Reverse of _ids, so a favorites id can be turned back into its row.
        /// </summary>
        private readonly Dictionary<string, Item> _byId = new Dictionary<string, Item>();
        /// <summary>
        /// The description key of each registered row, which Mark and DescriptionOf translate again
        /// on each call.
        /// </summary>
        private readonly Dictionary<Item, string> _descriptionKeys = new Dictionary<Item, string>();
        /// <summary>Rows that only act inside their own menu.</summary>
        private readonly HashSet<Item> _onlyInOwnMenu = new HashSet<Item>();
        /// <summary>The spawn each such row calls, keyed by the row, so a VALUES choice can be favorited.</summary>
        private readonly Dictionary<Item, Action<int>> _directSpawns = new Dictionary<Item, Action<int>>();
        /// <summary>The menus that only show settings.</summary>
        private readonly HashSet<NativeUI.Menu> _readOnly = new HashSet<NativeUI.Menu>();
    }
}
