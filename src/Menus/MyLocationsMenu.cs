using System;
using System.Collections.Generic;
using GTA;
using NativeUI;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Features;
using JalraNix.IVVaultMenu.Localization;
using Keys = System.Windows.Forms.Keys;

namespace JalraNix.IVVaultMenu.Menus;

/// <summary>
/// The MY LOCATIONS popup. Record here opens the name entry; each saved location is a list
/// row whose selector picks Teleport or Delete.
/// </summary>
internal sealed class MyLocationsMenu
{
    /// <summary>
    /// Indices follow the order of Choices().
    /// </summary>
    private const int TeleportChoice = 0;
    private const int DeleteChoice = 1;

    private readonly MenuBuilder _ui;
    private readonly Menu _menu;
    private readonly Toast _toast;
    private readonly TeleportFeatures _teleport;
    private readonly MyLocations _store;
    private readonly Action<bool> _setFastTicks;
    private readonly Item.Button _recordItem;

    private readonly NameEntry _entry = new();
    private readonly ConfirmStep _deleteStep = new();
    private bool _entryArmed;
    private bool _entryClosing;
    /// <summary>
    /// Location whose first delete press is pending in _deleteStep; null when none is pending.
    /// </summary>
    private string _deleteName;

    public MyLocationsMenu(MenuBuilder ui, Menu menu, Toast toast, TeleportFeatures teleport, MyLocations store, Action<bool> setFastTicks)
    {
        _ui = ui;
        _menu = menu;
        _toast = toast;
        _teleport = teleport;
        _store = store;
        _setFastTicks = setFastTicks;
        _recordItem = new Item.Button(menu, "", "", true, () => ui.Safe("teleport.record", BeginEntry));

        ShowRecordLabel();
        Rebuild();
        // While typing, the record row shows the typed text and keeps it. The list is rebuilt so
        // rows pick up the new wording.
        ui.OnRelabel(() =>
        {
            if (!_entry.Active)
            {
                ShowRecordLabel();
            }
            Rebuild();
        });
    }

    /// <summary>The popup the dispatcher shows for the Saved Locations row.</summary>
    public Menu Menu => _menu;

    /// <summary>True while the typing entry is running.</summary>
    public bool EntryActive => _entry.Active;

    public void Update(bool anyMenuOpen)
    {
        if (_entry.Active)
        {
            // The opening Enter may still be down; arm confirm only once Enter has been
            // observed released.
            if (!_entryArmed && !Game.isKeyPressed(Keys.Enter))
            {
                _entryArmed = true;
            }
            if (!anyMenuOpen)
            {
                EndEntry(); // the player closed the tree with back.
            }
        }
        else if (_entryClosing && !Game.isKeyPressed(Keys.Enter) && !Game.isKeyPressed(Keys.Back)
                 && !Game.isKeyPressed(Keys.Escape))
        {
            // Keep navigation off until Enter, Back and Escape are all released.
            FinishEntry();
        }
    }

    /// <summary>
    /// Owns this menu's keys while the entry runs: Enter, BACK, ESC and typing. The menu key
    /// ends the entry and is passed on.
    /// </summary>
    public bool HandleKey(GTA.KeyEventArgs e, Keys menuKey)
    {
        if (e.Key == menuKey)
        {
            EndEntry();
            return false;
        }
        switch (e.Key)
        {
            case Keys.Enter:
                if (_entryArmed)
                {
                    ConfirmEntry();
                }
                break;
            case Keys.Back:
                _entry.Backspace();
                break;
            case Keys.Escape:
                EndEntry();
                break;
            default:
                // A modified keystroke is some other binding; drop it.
                if (!e.Control && !e.Alt)
                {
                    _entry.Type(e.Key, e.Shift);
                }
                break;
        }

        if (_entry.Active)
        {
            // The trailing underscore is the cursor; an empty entry shows just the cursor.
            _recordItem.TitleText = _entry.Text + "_";
        }
        return true;
    }

    /// <summary>
    /// Leaves the entry without touching the popup, for whatever closed it from underneath.
    /// </summary>
    public void Abort()
    {
        if (_entry.Active || _entryClosing)
        {
            _entry.End();
            FinishEntry();
        }
    }

    private void ShowRecordLabel()
    {
        MenuBuilder.SetTexts(_recordItem, "teleport.record", "teleport.record.desc");
    }

    private void BeginEntry()
    {
        _entry.Begin();
        _entryArmed = false;
        _entryClosing = false;
        MenuBuilder.SetNavigationKeys(_menu, false);
        Natives.SetPauseMenuDisabled(true);
        _setFastTicks(true);
        _recordItem.TitleText = "_";
        _recordItem.DescriptionText = Theme.Wrap(Strings.T("teleport.name.desc"));
    }

    private void ConfirmEntry()
    {
        var name = _entry.Value;
        // An empty name takes a numbered default instead of being rejected.
        if (name.Length == 0)
        {
            name = _store.NextAutoName(Strings.T("location.auto")); // Enter with an empty field takes the numbered default.
        }

        // On a duplicate name the entry stays open so another name can be typed.
        if (_store.Contains(name))
        {
            _toast.Say("toast.loc.duplicate", name);
            return;
        }

        // If the current spot cannot be read, the entry closes with nothing saved.
        if (!_teleport.TryGetHere(out var spot))
        {
            EndEntry();
            return;
        }

        if (!_store.Add(name, spot))
        {
            _toast.Say("toast.loc.failed");
            EndEntry();
            return;
        }

        _toast.Say("toast.loc.saved", name);
        // The record is looked up again after Add so the log shows what the store holds.
        Log.Write("Location recorded: " + LocationFile.Format(_store.Find(name)));
        EndEntry();
        // Rebuilt after EndEntry so the new row appears below Record here.
        Rebuild();
    }

    /// <summary>Shared by confirm, back and ESC; the entered text is always discarded.</summary>
    public void EndEntry()
    {
        _entry.End();
        // Stay gated until the keys are physically released.
        _entryClosing = true;
        ShowRecordLabel();
    }

    private void FinishEntry()
    {
        _entryClosing = false;
        MenuBuilder.SetNavigationKeys(_menu, true);
        Natives.SetPauseMenuDisabled(false);
        _setFastTicks(false);
    }

    private void Rebuild()
    {
        // Everything is cleared, including the record row, so it is always re-added first.
        while (_menu.Items.Count > 0)
        {
            _menu.RemoveAt(_menu.Items.Count - 1);
        }
        _menu.Add(_recordItem);

        var entries = _store.Entries;
        if (entries.Count == 0)
        {
            // Inert row carrying the empty-state notice beneath Record here.
            var none = new Item.Button(_menu, "", "", false);
            MenuBuilder.SetTexts(none, "teleport.mine.none", "teleport.mine.none.desc");
            return;
        }

        foreach (var entry in entries)
        {
            var spot = entry;
            // Declared before assignment so the callback can read this row's SelectedIndex.
            Item.List row = null;
            row = VaultList.Create(_menu, spot.Name, "", Choices(), () =>
            {
                _ui.Safe("teleport.mine", () => OnRow(spot, row.SelectedIndex));
            });
            // The title is passed as a function, so the saved name is read again on each relabel.
            MenuBuilder.SetTexts(row, () => spot.Name, "teleport.mine.row.desc");
        }
    }

    private static List<string> Choices()
    {
        return
        [
            Strings.T("location.teleport"),
            Strings.T("location.delete"),
        ];
    }

    private void OnRow(LocationEntry spot, int choice)
    {
        switch (choice)
        {
            case TeleportChoice:
                // Teleporting drops any pending delete, so a later delete again needs the
                // confirming press.
                _deleteStep.Reset();
                _teleport.ToSpot("my-location", spot.Name, spot.X, spot.Y, spot.Z, spot.Heading);
                break;
            case DeleteChoice:
                if (_deleteName != spot.Name)
                {
                    _deleteStep.Reset(); // a different location's first delete press is a fresh press.
                }
                _deleteName = spot.Name;
                // When Press returns false, only the notice is shown and nothing is deleted.
                if (!_deleteStep.Press(Environment.TickCount))
                {
                    _toast.Show(Strings.T("toast.loc.confirm", spot.Name), ConfirmStep.WindowMs);
                    break;
                }
                if (_store.Delete(spot.Name))
                {
                    _toast.Say("toast.loc.deleted");
                    Log.Write("Location deleted: " + spot.Name);
                }
                // Cleared whether or not the store found the name.
                _deleteName = null;
                Rebuild();
                // Shown again so the rebuilt rows appear in the open popup.
                Menu.Show(_menu);
                break;
        }
    }
}
