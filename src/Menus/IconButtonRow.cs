using GTA;
using NativeUI;
using JalraNix.IVVaultMenu.Core;
using Drawing = System.Drawing;

namespace JalraNix.IVVaultMenu.Menus
{
	public static partial class IconButton
	{
		/// <summary>Draws a main-menu row the way VaultList draws a list row: the fill, the icon where IconRowLayout puts it, and the title in the room it leaves.</summary>
		/// <remarks>Throws on failure; Draw catches and retries without the icon.</remarks>
		private static void DrawRow(Item.Button item, Graphics g, Drawing.PointF position, Drawing.SizeF size, bool icon)
		{
			bool selected = item.IsSelected;
			g.DrawRectangle(new Drawing.RectangleF(position.X, position.Y, size.Width, size.Height),
				selected ? Theme.Amber : Theme.CharcoalGlass);
			if (icon)
			{
				float side = IconRowLayout.IconSize(size.Height);
				g.DrawSprite(Icons[item][selected ? 1 : 0], new Drawing.RectangleF(position.X + IconRowLayout.IconLeft,
					position.Y + IconRowLayout.IconTop(size.Height), side, side));
			}
			g.DrawText(item.TitleText, new Drawing.RectangleF(position.X + IconRowLayout.TextLeft(size.Height, icon), position.Y + 5f,
				IconRowLayout.TextRoom(size.Height, icon), 30f), TextAlignment.Left, selected ? Theme.OnAmber : Theme.Ivory, Theme.Current.Item);
		}
	}
}
