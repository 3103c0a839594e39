/*
 * Builds the Player section: a root menu with five submenus, filled through the builder's helpers
 * with switches bound to settings getters and setters plus feature callbacks. Switches whose
 * effect the game may refuse are kept in locals, and the feature object gets a callback that
 * unticks that switch and shows a note. The outfit buttons refresh the clothing menu after
 * changing clothes.
 */
using System.Collections.Generic;
using NativeUI;
using JalraNix.IVVaultMenu.Config;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Features;

namespace JalraNix.IVVaultMenu.Menus;

/// <summary>
/// The Player section and its Health/Protection/Abilities/Appearance/Fun groups.
/// </summary>
internal sealed class PlayerMenu
{
    /// <summary>The top of the menu tree; its section button puts it on screen.</summary>
    public readonly Menu Root;

    public PlayerMenu(MenuBuilder ui, MenuSettings settings, Toast toast, PlayerFeatures player, ClothingFeatures clothing)
    {
        Root = ui.NewMenu("section.player");

        var health = ui.NewMenu("player.health");
        ui.Section(Root, health, "player.health");
        ui.Cheat(health, "player.god", () => settings.GodMode, v => settings.GodMode = v, player.SetGodMode, "toast.god.on", "toast.god.off");
        ui.Button(health, "player.heal", player.Heal);
        // Both regen switches pass a no-op apply callback, so toggling only changes the setting
        // and applies nothing at that moment.
        ui.Cheat(health, "player.regen", () => settings.HealthRegen, v => settings.HealthRegen = v, _ => { }, "toast.regen.on", "toast.regen.off");
        ui.Cheat(health, "player.armorregen", () => settings.ArmorRegen, v => settings.ArmorRegen = v, _ => { }, "toast.armorregen.on", "toast.armorregen.off");

        // Protection — every switch also forces one immediate pass.
        var protection = ui.NewMenu("player.protection");
        ui.Section(Root, protection, "player.protection");
        ui.Cheat(protection, "player.fireproof", () => settings.FireProof, v => settings.FireProof = v, player.ApplyFlagsNow, "toast.fireproof.on", "toast.fireproof.off");
        // Kept so the unsupported callbacks below can untick these two switches later.
        var drowning = ui.Cheat(protection, "player.nodrown", () => settings.NoDrowning, v => settings.NoDrowning = v, player.ApplyFlagsNow, "toast.nodrown.on", "toast.nodrown.off");
        var critical = ui.Cheat(protection, "player.nocrit", () => settings.NoCriticalHits, v => settings.NoCriticalHits = v, player.ApplyFlagsNow, "toast.nocrit.on", "toast.nocrit.off");
        ui.Cheat(protection, "player.seatbelt", () => settings.SeatBelt, v => settings.SeatBelt = v, player.ApplyFlagsNow, "toast.seatbelt.on", "toast.seatbelt.off");
        ui.Cheat(protection, "player.carjack", () => settings.AntiCarjack, v => settings.AntiCarjack = v, player.ApplyFlagsNow, "toast.carjack.on", "toast.carjack.off");
        ui.Cheat(protection, "player.ragdoll", () => settings.NoRagdoll, v => settings.NoRagdoll = v, player.SetNoRagdoll, "toast.ragdoll.on", "toast.ragdoll.off");
        // A switch the game cannot hold goes off with a one-shot note.
        player.DrowningUnsupported = () => Unsupported(drowning, toast);
        player.CriticalHitsUnsupported = () => Unsupported(critical, toast);

        var abilities = ui.NewMenu("player.abilities");
        ui.Section(Root, abilities, "player.abilities");
        ui.Cheat(abilities, "player.sprint", () => settings.UnlimitedSprint, v => settings.UnlimitedSprint = v, player.SetUnlimitedSprint, "toast.sprint.on", "toast.sprint.off");
        var fastRun = ui.Cheat(abilities, "player.fastrun", () => settings.FastRun, v => settings.FastRun = v, player.SetFastRun, "toast.fastrun.on", "toast.fastrun.off");
        // Fast Run uses its own handler rather than Unsupported, so it can show a dedicated note.
        player.FastRunUnsupported = () =>
        {
            // The IsOn check makes the note one-shot: after the untick, a repeated report does
            // nothing.
            if (fastRun.IsOn)
            {
                fastRun.Untick();
                toast.Say("toast.fastrun.unsupported");
            }
        };

        // The saved run speed is passed through RunSpeed.Clamp before it becomes the row's
        // starting index.
        ui.TextList(abilities, "player.runspeed", () => new List<string>(RunSpeed.Labels), null, player.SetRunSpeed).SelectedIndex = RunSpeed.Clamp(settings.RunSpeed);

        var appearance = ui.NewMenu("player.appearance");
        ui.Section(Root, appearance, "player.appearance");
        // Declared null before the random-outfit lambda so the lambda can capture it; the ?.
        // covers a press before the assignment below, while the default-outfit lambda runs only
        // after it and uses plain access.
        ClothingMenu clothingMenu = null;
        ui.Button(appearance, "player.outfit.random", () =>
        {
            player.RandomOutfit();
            clothingMenu?.Refresh(true);
        });
        clothingMenu = new ClothingMenu(ui, appearance, clothing);
        ui.Button(appearance, "player.outfit.default", () =>
        {
            player.DefaultOutfit();
            clothingMenu.Refresh(true);
        });
        // Helmet uses a plain Toggle rather than Cheat, so no settings getter or setter is bound
        // here.
        ui.Toggle(appearance, "player.helmet", on =>
        {
            player.SetHelmet(on);
            toast.Say(on ? "toast.helmet.on" : "toast.helmet.off");
        });

        var fun = ui.NewMenu("player.fun");
        ui.Section(Root, fun, "player.fun");
        ui.Button(fun, "player.fun.ragdoll", player.Ragdoll);
        ui.Button(fun, "player.fun.onehp", player.OneHealth);
        ui.Button(fun, "player.fun.kill", player.Kill);
    }

    /// <summary>
    /// Turns a player switch off with a one-shot unsupported notice when the game reports
    /// it could not hold.
    /// </summary>
    private static void Unsupported(CheatToggle cheat, Toast toast)
    {
        // Only a switch that is still on is unticked, so a repeated report shows the note just
        // once.
        if (cheat.IsOn)
        {
            cheat.Untick();
            toast.Say("toast.unsupported");
        }
    }
}
