using System;
using System.Collections.Generic;
using System.IO;

namespace JalraNix.IVVaultMenu.Menus
{
	/// <summary>How the main menu is laid out: the icon files under assets/icons and the heading a section is grouped under.</summary>
	internal static class MainMenuLayout
	{
		/// <summary>Under assets/, where the icon files live.</summary>
		public const string IconFolder = "icons";

		/// <summary>Every section heading, the file under <see cref="IconFolder"/> its row's icon is drawn from.</summary>
		public static readonly KeyValuePair<string, string>[] Sections = new KeyValuePair<string, string>[]
		{
			new KeyValuePair<string, string>("section.favorites", "star.png"),
			new KeyValuePair<string, string>("section.player", "user.png"),
			new KeyValuePair<string, string>("section.combat", "crosshair.png"),
			new KeyValuePair<string, string>("section.vehicles", "car.png"),
			new KeyValuePair<string, string>("section.world", "globe.png"),
			new KeyValuePair<string, string>("section.teleport", "map-pin.png"),
			new KeyValuePair<string, string>("section.settings", "settings.png")
		};

		/// <summary>The sections grouped under Combat, in their order.</summary>
		public static readonly string[] Combat =
		{
			"section.weapons", "section.police", "section.money"
		};

		/// <summary>The sections grouped under Settings ahead of the rest.</summary>
		public static readonly string[] SettingsFirst =
		{
			"section.utility"
		};

		/// <summary>The sections grouped under Settings after the rest.</summary>
		public static readonly string[] SettingsLast =
		{
			"section.credits"
		};

		/// <summary>The heading a section is grouped under: empty for a main-menu section, null for one the layout does not group.</summary>
		public static string ParentOf(string key)
		{
			// A top-level section returns an empty string, which keeps it distinct from null,
			// meaning not grouped at all.
			foreach (KeyValuePair<string, string> section in Sections)
				if (section.Key == key) return "";

			// Combat is checked first, so a key listed under both headings is grouped under
			// Combat.
			if (Array.IndexOf(Combat, key) >= 0) return "section.combat";
			if (Array.IndexOf(SettingsFirst, key) >= 0 || Array.IndexOf(SettingsLast, key) >= 0) return "section.settings";
			return null;
		}

		/// <summary>The sections whose icon is not under assets/icons, in the order the layout lists them.</summary>
		public static List<string> MissingIcons(string assets)
		{
			var missing = new List<string>();
			foreach (KeyValuePair<string, string> section in Sections)
				if (IconPath(assets, section.Value) == null) missing.Add(section.Value);
			return missing;
		}

		/// <summary>The readable file with this name under assets/icons, or null when there is none.</summary>
		public static string IconPath(string assets, string file)
		{
			try
			{
				// A null or empty name returns null without touching the file system.
				if (string.IsNullOrEmpty(assets) || string.IsNullOrEmpty(file)) return null;

				// An invalid path character throws ArgumentException and a misplaced colon throws
				// NotSupportedException. Both are caught below and treated as no file.
				string path = Path.Combine(assets, IconFolder, file);
				// File.Exists returns false instead of throwing when the path cannot be checked.
				return File.Exists(path) ? path : null;
			}
			catch (ArgumentException) { return null; }
			catch (NotSupportedException) { return null; }
		}
	}
}
