using System;
using System.Collections.Generic;

namespace JalraNix.IVVaultMenu.Menus
{
	/// <summary>Values read out of a game once, kept in step with it.</summary>
	/// <remarks>The game fills its tables while the save loads, and a feature reads them on the first frame, so the copy
	/// starts out short. Copied at construction, it stays short, and the list shows one value of a hundred.</remarks>
	internal static class ListValues
	{
		/// <summary>Copies <paramref name="fresh"/> into <paramref name="target"/>, changing size when the counts differ. False when the table is still empty.</summary>
		public static bool Replace(IList<string> target, IList<string> fresh)
		{
			// An empty table leaves the target untouched, so the caller can try again on a later
			// frame.
			if (fresh == null || fresh.Count == 0) return false;
			if (ReferenceEquals(target, fresh)) return true;

			// The target is changed in place, so every holder of the same list sees the new
			// values.
			for (int i = 0; i < fresh.Count; i++)
			{
				if (i < target.Count) target[i] = fresh[i];
				else target.Add(fresh[i]);
			}
			while (target.Count > fresh.Count) target.RemoveAt(target.Count - 1);
			return true;
		}
	}
}
