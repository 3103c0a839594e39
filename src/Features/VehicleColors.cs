using System.Collections.Generic;
using GTA;

namespace JalraNix.IVVaultMenu.Features
{
    // Vehicle colour indices offered in the menu, with their translation keys in the same order.
    // CarcolsCount is the number of entries in the stock colour table.
    internal static class VehicleColors
    {
        /// <summary>
        /// This counts the stock colour table, not the 16 entries offered below.
        /// </summary>
        public const int CarcolsCount = 134;

        /// <summary>
        /// Keys and Palette must keep the same length and order, since entry i of one labels entry
        /// i of the other.
        /// </summary>
        public static readonly List<string> Keys = new List<string> {
            "color.black", "color.white", "color.silver", "color.graphite", "color.red",
            "color.darkred", "color.orange", "color.yellow", "color.green", "color.darkgreen",
            "color.blue", "color.darkblue", "color.lightblue", "color.purple", "color.brown",
            "color.beige" };

        public static readonly ColorIndex[] Palette = {
            ColorIndex.Black, ColorIndex.FrostWhite, ColorIndex.SilverPoly, ColorIndex.GunMetalPoly,
            ColorIndex.VeryRed, ColorIndex.MellowBurgundy, ColorIndex.LammyOrange,
            ColorIndex.RaceYellowSolid, ColorIndex.Green, ColorIndex.DarkGreenPoly, ColorIndex.Blue,
            ColorIndex.MidnightBlue, ColorIndex.SurfBlue, ColorIndex.TempleCurtainPurple,
            ColorIndex.BistonBrownPoly, ColorIndex.AntelopeBeige };
    }
}
