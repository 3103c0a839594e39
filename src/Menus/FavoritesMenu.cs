/*
 * Keeps a Favorites menu whose rows mirror feature items found elsewhere in the builder.
 * ToggleSelected resolves the selected row's ID, from _mirrorIds inside Favorites or from the
 * builder elsewhere. It toggles that ID in the saved settings and then calls Rebuild. Rebuild
 * empties Root and creates one mirror per stored ID, and each mirror's callbacks forward to its
 * original item inside _ui.Safe. Sync copies checkbox states and list selections from the
 * originals back onto the mirrors.
 */
using System;
using System.Collections.Generic;
using NativeUI;
using JalraNix.IVVaultMenu.Config;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Localization;

namespace JalraNix.IVVaultMenu.Menus
{
	/// <summary>
	/// Builds and owns the Favorites section.
	/// </summary>
	internal sealed class FavoritesMenu
	{
		public readonly Menu Root;

		private readonly MenuBuilder _ui;
		private readonly MenuSettings _settings;
		private readonly Toast _toast;

		/// <summary>Each favorite mirror paired with the original item it copies.</summary>
		private readonly List<KeyValuePair<Item, Item>> _mirrors = new List<KeyValuePair<Item, Item>>();

		/// <summary>Mirrors each favorite item's ID. This is how toggling works, not a label check.</summary>
		private readonly Dictionary<Item, string> _mirrorIds = new Dictionary<Item, string>();

		public FavoritesMenu(MenuBuilder ui, MenuSettings settings, Toast toast)
		{
			_ui = ui;
			_settings = settings;
			_toast = toast;

			Root = ui.NewMenu("section.favorites");
			// Rebuild is handed to the builder's relabel hook, since mirror titles are only set
			// from Strings.T when Rebuild runs.
			ui.OnRelabel(Rebuild);
		}

		/// <summary>Adds the selected feature to Favorites, or removes it.</summary>
		public void ToggleSelected(Menu current)
		{
			if (current == null || current.Items.Count == 0 || _ui.IsReadOnly(current)) return;

			int i = current.SelectedIndex;
			if (i < 0 || i >= current.Items.Count) return;
			Item item = current.Items[i];

			string id;
			if (current == Root)
			{
				// Inside Favorites the row is a mirror, so its ID comes from _mirrorIds; the
				// empty-list note has no entry and returns here.
				if (!_mirrorIds.TryGetValue(item, out id)) return;
			}
			else
			{
				// Selections in menus the builder does not own are ignored without a toast.
				if (!_ui.Owns(current)) return;
				id = _ui.IdOf(item);
			}
			if (id == null) { _toast.Say("toast.fav.cant"); return; }

			bool limited;
			bool added = FavoriteList.Toggle(_settings.Favorites, id, out limited);
			// A full list leaves settings unsaved and the menu unrebuilt; the toast names
			// FavoriteList.Max.
			if (limited) { _toast.Say("toast.fav.full", FavoriteList.Max); return; }

			_settings.Save();
			_ui.RefreshMarks();
			Rebuild();
			// Rebuild has just replaced Root's rows, so a toggle made from Favorites shows that
			// menu again.
			if (current == Root) Menu.Show(Root);

			_toast.Say(added ? "toast.fav.added" : "toast.fav.removed", Strings.T(id));
			Log.Write("Favorite " + (added ? "added: " : "removed: ") + id);
		}

		/// <summary>Brings the mirrors in line with the values their originals now hold.</summary>
		public void Sync()
		{
			foreach (var pair in _mirrors)
			{
				var mirror = pair.Key as Item.CheckBox;
				var original = pair.Value as Item.CheckBox;
				if (mirror != null && original != null && mirror.IsChecked != original.IsChecked)
					mirror.IsChecked = original.IsChecked;

				var mirrorList = pair.Key as Item.List;
				var originalList = pair.Value as Item.List;
				// The index is copied only when it fits the mirror's own entries, which were
				// copied once at build time. If the mirror holds 1 entry and the original selects
				// index 5, nothing is copied.
				if (mirrorList != null && originalList != null
					&& mirrorList.SelectedIndex != originalList.SelectedIndex
					&& originalList.SelectedIndex < mirrorList.ItemList.Count)
					mirrorList.SelectedIndex = originalList.SelectedIndex;
			}
		}

		/// <summary>Recreates the list: titles get the language, values the original has.</summary>
		public void Rebuild()
		{
			while (Root.Items.Count > 0) Root.RemoveAt(Root.Items.Count - 1);
			_mirrors.Clear();
			// Both maps are cleared with the rows, so no pair points at a removed mirror.
			_mirrorIds.Clear();

			foreach (string id in _settings.Favorites)
			{
				Item original = _ui.ItemOf(id);
				// An ID with no item, or with an unsupported action, gets no row but stays in
				// settings.
				if (original == null) continue;

				Item mirror = Mirror(id, original);
				if (mirror == null) continue;
				MenuStyle.Apply(mirror);

				mirror.TitleText = Theme.FitTitle(Strings.T(id));
				mirror.DescriptionText = _ui.DescriptionOf(original) ?? original.DescriptionText;

				_mirrors.Add(new KeyValuePair<Item, Item>(mirror, original));
				// ToggleSelected looks up this entry to toggle a favorite from within Favorites.
				_mirrorIds[mirror] = id;
			}

			if (_mirrors.Count == 0)
			{
				// An empty list shows a single note rather than a blank menu.
				MenuBuilder.SetTexts(new Item.Button(Root, Strings.T("favorites.empty"),
					Strings.T("favorites.empty.desc"), false),
					"favorites.empty", "favorites.empty.desc");
			}
		}

		/// <summary>Builds a mirror of the item, so both screens show the same thing and work without closing.</summary>
		private Item Mirror(string id, Item original)
		{
			switch (_ui.ActionOf(original))
			{
				case FavoriteAction.Toggle:
				{
					var box = (Item.CheckBox)original;
					return new Item.CheckBox(Root, Strings.T(id), "", box.IsChecked, true, isChecked =>
						_ui.Safe(id, () =>
						{
							// Skipping an unchanged value keeps the original's change event from
							// firing twice.
							if (box.IsChecked == isChecked) return;
							box.IsChecked = isChecked;
							box.CheckedChangedRaiser();
						}));
				}

				case FavoriteAction.List:
				{
					var list = (Item.List)original;
					// Declared before assignment so the press lambda can read the mirror's
					// selection.
					Item.List mirror = null;
					// Built on the first press and reused afterwards.
					Action toggle = null;
					mirror = VaultList.Create(Root, Strings.T(id), "", new List<string>(list.ItemList),
						() => _ui.Safe(id, toggle ?? (toggle = () =>
						{
							list.SelectedIndex = mirror.SelectedIndex;
							list.PerformClick();
						})),
						index => _ui.Safe(id, () => { list.SelectedIndex = index; list.SelectedIndexChangedRaiser(); }));
					// Same bound as in Sync: an index beyond the copied entries is left unset.
					if (list.SelectedIndex < mirror.ItemList.Count) mirror.SelectedIndex = list.SelectedIndex;
					return mirror;
				}

				case FavoriteAction.Spawn:
				{
					var list = (Item.List)original;
					Action<int> spawn = _ui.DirectSpawnOf(original);
					Item.List mirror = null;
					Action press = null;
					mirror = VaultList.Create(Root, Strings.T(id), "", new List<string>(list.ItemList),
						() => _ui.Safe(id, press ?? (press = () =>
						{
							list.SelectedIndex = mirror.SelectedIndex;
							// Spawns the entry selected on the mirror, after the original's
							// selection is set to match.
							spawn(mirror.SelectedIndex);
						})),
						index => _ui.Safe(id, () => list.SelectedIndex = index));
					if (list.SelectedIndex < mirror.ItemList.Count) mirror.SelectedIndex = list.SelectedIndex;
					return mirror;
				}

				case FavoriteAction.OpenMenu:
				{
					var button = (Item.Button)original;
					Menu nested = button.NestedMenu;
					return new Item.Button(Root, Strings.T(id), "", true,
						() => _ui.Safe(id, () =>
						{
							// The original is clicked first, then its nested menu is shown from
							// Favorites.
							button.PerformClick();
							Menu.Show(nested);
						}));
				}

				case FavoriteAction.Press:
				{
					var button = (Item.Button)original;
					return new Item.Button(Root, Strings.T(id), "", true,
						() => _ui.Safe(id, button.PerformClick));
				}
			}
			// Reached for any action not matched above; Rebuild skips such IDs.
			return null;
		}
	}
}
