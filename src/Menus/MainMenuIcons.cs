using System;
using System.Collections.Generic;
using System.IO;
using GTA;
using NativeUI;
using JalraNix.IVVaultMenu.Core;

namespace JalraNix.IVVaultMenu.Menus
{
	/// <summary>The icons under the main menu's rows, loaded from assets/icons once.</summary>
	internal sealed class MainMenuIcons : IDisposable
	{
		/// <summary>One pair per section, normal and selected, in the order the button asks for them.</summary>
		private readonly Dictionary<string, Texture[]> _icons = new Dictionary<string, Texture[]>();

		public MainMenuIcons(string assets)
		{
			// No textures are loaded, and Apply then finds nothing for any key.
			if (!IconButton.CanDrawIcons) return; // generation failed, the rows fall back and none of these would be read

			int loaded = 0;
			foreach (KeyValuePair<string, string> section in MainMenuLayout.Sections)
			{
				Texture[] pair = Load(assets, section.Value);
				// A missing or unloadable file only leaves that row without an icon. The rest
				// still load.
				if (pair == null) continue;

				_icons[section.Key] = pair;
				loaded++;
			}

			Log.Write("Main menu icons: " + loaded + " of " + MainMenuLayout.Sections.Length + " loaded");
		}

		public void Apply(Item.Button item, string key)
		{
			Texture[] pair;
			if (_icons.TryGetValue(key, out pair))
				IconButton.SetIcon(item, pair[0], pair[1]);
		}

		public void Dispose()
		{
			// IconButton's references are dropped before the textures are disposed, so no row
			// draws with a released texture.
			IconButton.ClearIcons();
			foreach (Texture[] pair in _icons.Values)
				foreach (Texture texture in pair)
					try { texture.Dispose(); }
					catch (Exception ex) { Log.Write("Main menu icon not released: " + ex.Message); }
			_icons.Clear();
		}

		/// <summary>A pair for one icon file: the same PNG tinted in the theme's amber and in the colour shown on amber.</summary>
		private static Texture[] Load(string assets, string file)
		{
			string path = MainMenuLayout.IconPath(assets, file);
			if (path == null)
			{
				Log.Write("Main menu icon missing, its row shows the text alone: " + Path.Combine(MainMenuLayout.IconFolder, file));
				return null;
			}

			Texture normal = null;
			Texture selected = null;
			string reason;
			try
			{
				string folder = Path.GetDirectoryName(path);
				normal = Resource.LoadTextureWithColor(folder, file, Theme.Amber);
				selected = Resource.LoadTextureWithColor(folder, file, Theme.OnAmber);
				if (normal != null && selected != null) return new Texture[] { normal, selected };
				reason = "no texture";
			}
			catch (Exception ex)
			{
				reason = ex.Message;
			}

			// If only one of the two tints loaded, it is released here so it does not stay
			// allocated.
			if (normal != null) normal.Dispose();
			if (selected != null) selected.Dispose();
			Log.Write("Main menu icon not loaded, its row shows the text alone (" + file + "): " + reason);
			return null;
		}
	}
}
