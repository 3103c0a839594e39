using System;
using System.Globalization;
using NativeUI;
using JalraNix.IVVaultMenu.Config;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Features;

namespace JalraNix.IVVaultMenu.Menus;

/// <summary>
/// The Police section: wanted-level controls and the ignore switches.
/// </summary>
internal sealed class PoliceMenu
{
    private readonly Item.Slider _wantedItem;

    /// <summary>The top of the menu tree; its section button puts it on screen.</summary>
    public readonly Menu Root;

    public PoliceMenu(MenuBuilder ui, MenuSettings settings, Toast toast, PoliceFeatures police)
    {
        Root = ui.NewMenu("section.police");
        var menu = Root;

        // Declared first so Never Wanted can turn Freeze off when it comes on.
        CheatToggle freezeWanted = null;
        var neverWanted = ui.Cheat(menu, "police.never", () => settings.NeverWanted, v => settings.NeverWanted = v, on =>
        {
            if (on && freezeWanted != null)
            {
                freezeWanted.TurnOff();
            }
            police.SetNeverWanted(on);
        }, "toast.never.on", "toast.never.off");

        // A non-zero wanted pick or Freeze turning on makes Never Wanted step aside.
        Action yieldNeverWanted = () =>
        {
            if (neverWanted.IsOn)
            {
                neverWanted.TurnOff();
                toast.SayAfter("toast.never.auto");
            }
        };

        ui.Button(menu, "police.clear", police.ClearWanted);
        // The range is 0 to 6, starting at 0. Only a level above zero after clamping makes Never
        // Wanted turn off.
        _wantedItem = ui.Slider(menu, "police.wanted", 0, WantedLevel.Max, 0, level =>
        {
            var clamped = WantedLevel.Clamp(level);
            if (clamped > 0)
            {
                yieldNeverWanted();
            }
            police.SetWanted(clamped);
        });

        // Turning Freeze off does nothing here beyond storing the setting. The last argument shows
        // the frozen level with invariant digits.
        freezeWanted = ui.Cheat(menu, "police.freeze", () => settings.FreezeWanted, v => settings.FreezeWanted = v, on =>
        {
            if (on)
            {
                yieldNeverWanted();
                police.SetFreezeWanted(true);
            }
        }, "toast.freeze.on", "toast.freeze.off", () => settings.FrozenWantedLevel.ToString(CultureInfo.InvariantCulture));

        var ignore = ui.Cheat(menu, "police.ignore", () => settings.PoliceIgnore, v => settings.PoliceIgnore = v, police.SetPoliceIgnore, "toast.ignore.on", "toast.ignore.off");
        // When the game can't hold the switch, it is unticked with a notice, but only if it was
        // on.
        police.PoliceIgnoreUnsupported = () =>
        {
            if (ignore.IsOn)
            {
                ignore.Untick();
                toast.Say("toast.unsupported");
            }
        };

        ui.Cheat(menu, "police.everyone", () => settings.EveryoneIgnores, v => settings.EveryoneIgnores = v, police.SetEveryoneIgnores, "toast.everyone.on", "toast.everyone.off");
    }

    /// <summary>Pulls the displayed slider level to the game's own; no re-apply, no toast.</summary>
    public void RefreshFromGame()
    {
        _wantedItem.CurrentValue = PoliceFeatures.CurrentLevel;
    }
}
