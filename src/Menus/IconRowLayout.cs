using System;

namespace JalraNix.IVVaultMenu.Menus
{
	/// <summary>Where the icon on a main-menu row goes and where the text starts next to it, in the row's own units.</summary>
	internal static class IconRowLayout
	{
		/// <summary>Where the text starts in a row without an icon.</summary>
		public const float TextInset = 11f;

		/// <summary>How wide the text column is in a row without an icon.</summary>
		public const float TextWidth = 420f;

		/// <summary>How much of the row's height the icon takes.</summary>
		public const float IconShare = 0.6f;

		/// <summary>The space between the icon and the text, in the row's own units.</summary>
		public const float Gap = 8f;

		/// <summary>How tall the icon is, and so how wide.</summary>
		public static float IconSize(float rowHeight)
		{
			// Math.Round rounds halves to even. Example: a row height of 38 gives 22.8, which
			// rounds to 23.
			return (float)Math.Round(rowHeight * IconShare);
		}

		/// <summary>Where the icon's top edge is, centred in the row's height.</summary>
		public static float IconTop(float rowHeight)
		{
			// With a height of 38 and an icon of 23, (38 - 23) / 2 = 7.5, which floors to 7.
			return (float)Math.Floor((rowHeight - IconSize(rowHeight)) / 2);
		}

		/// <summary>Where the icon stands, at the left end of the row.</summary>
		public static float IconLeft { get { return TextInset; } }

		/// <summary>Where the text starts: the usual inset when there is no icon, the icon's right end with some space otherwise.</summary>
		public static float TextLeft(float rowHeight, bool hasIcon)
		{
			// With a height of 38 and an icon, the text starts at 11 + 23 + 8 = 42.
			return hasIcon ? IconLeft + IconSize(rowHeight) + Gap : TextInset;
		}

		/// <summary>How wide the text column is once the icon has taken its share.</summary>
		public static float TextRoom(float rowHeight, bool hasIcon)
		{
			// The text column shrinks by however far the text moved right. Example: 420 - (42 -
			// 11) = 389.
			return TextWidth - (TextLeft(rowHeight, hasIcon) - TextInset);
		}
	}
}
