using System;
using System.Collections.Generic;
using GTA;
using NativeUI;
using JalraNix.IVVaultMenu.Config;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Features;
using JalraNix.IVVaultMenu.Localization;
using Keys = System.Windows.Forms.Keys;

namespace JalraNix.IVVaultMenu.Menus;

/// <summary>
/// The Money section. A list adds preset amounts; Custom Cash opens a keyboard entry that
/// shows the typed amount on the row while digits arrive.
/// </summary>
internal sealed class MoneyMenu
{
    /// <summary>How long an "out of range" notice stays up while the entry stays open.</summary>
    private const int InvalidNoticeMs = 3000;

    /// <summary>The amounts offered, in whole dollars.</summary>
    private static readonly int[] Amounts =
    [
        10000,
        100000,
        1000000,
    ];

    private readonly MenuSettings _settings;
    private readonly Toast _toast;
    private readonly MoneyFeatures _money;
    private readonly Action<bool> _setFastTicks;

    /// <summary>The typed amount while an entry is running.</summary>
    private readonly MoneyEntry _entry = new();
    private readonly Item.Button _customItem;
    /// <summary>
    /// Stays false from BeginEntry until Enter is seen released, so the press that opened the entry
    /// cannot also confirm it.
    /// </summary>
    private bool _entryArmed;
    /// <summary>
    /// Set once the entry ends. FinishEntry clears it only after the keys are up, so the closing
    /// keystroke doesn't also drive the menu.
    /// </summary>
    private bool _entryClosing;

    /// <summary>The top of the menu tree; its section button puts it on screen.</summary>
    public readonly Menu Root;

    public MoneyMenu(MenuBuilder ui, MenuSettings settings, Toast toast, MoneyFeatures money, Action<bool> setFastTicks)
    {
        _settings = settings;
        _toast = toast;
        _money = money;
        _setFastTicks = setFastTicks;

        Root = ui.NewMenu("section.money");
        // Declared before assignment so the action can read the row's own SelectedIndex. Clamp
        // bounds it by Amounts.Length before indexing.
        Item.List addItem = null;
        addItem = ui.TextList(
            Root,
            "money.add",
            () =>
            {
                var labels = new List<string>(Amounts.Length);
                foreach (var amount in Amounts)
                {
                    labels.Add(Strings.Money(amount));
                }
                return labels;
            },
            () => _money.Add(Amounts[MenuBuilder.Clamp(addItem.SelectedIndex, Amounts.Length)]));

        // Created with empty texts; ShowCustomLabel fills them now and again on every relabel.
        _customItem = new Item.Button(Root, "", "", true, () => ui.Safe("money.custom", BeginEntry));
        ShowCustomLabel();
        ui.OnRelabel(ShowCustomLabel);
    }

    /// <summary>True while the typing entry is running.</summary>
    public bool EntryActive => _entry.Active;

    /// <summary>
    /// Labels the row for its action: the "set" wording while the setting sets the cash,
    /// the "add" wording otherwise.
    /// </summary>
    public void ShowCustomLabel()
    {
        var key = _settings.SetMoneyMode ? "money.custom.set" : "money.custom";
        MenuBuilder.SetTexts(_customItem, key, key + ".desc");
    }

    /// <summary>
    /// Per-frame upkeep while the entry runs: arm confirm once Enter is released, and finish
    /// when the whole tree has closed. Inert while idle.
    /// </summary>
    public void Update(bool anyMenuOpen)
    {
        if (_entry.Active)
        {
            // The Enter that opened the entry may still be down; arm confirm only once
            // Enter has been observed released.
            if (!_entryArmed && !Game.isKeyPressed(Keys.Enter))
            {
                _entryArmed = true;
            }
            if (!anyMenuOpen)
            {
                EndEntry(); // the player closed the tree with back — the keys return with it.
            }
        }
        else if (_entryClosing)
        {
            // Keep navigation off until Enter, Back and Escape are all released.
            if (!Game.isKeyPressed(Keys.Enter)
                && !Game.isKeyPressed(Keys.Back)
                && !Game.isKeyPressed(Keys.Escape))
            {
                FinishEntry();
            }
        }
    }

    /// <summary>
    /// Typing while the entry owns the tree. The menu key ends the entry and is passed on;
    /// every other key is handled here.
    /// </summary>
    public bool HandleKey(GTA.KeyEventArgs e)
    {
        // Returning false lets the caller act on the menu key after the entry has ended.
        if (e.Key == _settings.MenuKey)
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
                var digit = MoneyEntry.DigitOf(e.Key);
                // DigitOf gives a negative value for non-digit keys. Digits typed with a modifier
                // are ignored.
                if (digit >= 0 && !e.Shift && !e.Control && !e.Alt)
                {
                    _entry.Digit(digit);
                }
                break;
        }

        // After confirm or Escape the entry is inactive and EndEntry has already restored the
        // label, so it is not overwritten here.
        if (_entry.Active)
        {
            _customItem.TitleText = _entry.Display;
        }
        return true;
    }

    /// <summary>
    /// Leaves the entry without touching the tree — for whatever closed it from underneath
    /// (another section took over the screen).
    /// </summary>
    public void Abort()
    {
        // The tree is already gone, so the key-release wait is skipped and navigation, pause menu
        // and tick rate are restored at once.
        if (_entry.Active || _entryClosing)
        {
            _entry.End();
            FinishEntry();
        }
    }

    private void BeginEntry()
    {
        // The entry starts from the last confirmed amount.
        _entry.Begin(_settings.LastCustomAmount);
        _entryArmed = false; // the opening Enter is still down; wait for its release.
        _entryClosing = false;
        // Navigation off so typed Enter/Back don't move the menu, and the pause menu off because
        // Escape ends the entry. FinishEntry undoes all three.
        MenuBuilder.SetNavigationKeys(Root, false);
        Natives.SetPauseMenuDisabled(true);
        _setFastTicks(true);
        _customItem.TitleText = _entry.Display;
        _customItem.DescriptionText = Theme.Wrap(Strings.T("money.entry.desc"));
    }

    private void ConfirmEntry()
    {
        // On an invalid amount the entry stays open with its text so the player can correct it.
        if (!_entry.TryGetAmount(out var amount))
        {
            _toast.Show(Strings.T("money.invalid"), InvalidNoticeMs);
            return;
        }
        if (_settings.SetMoneyMode)
        {
            _money.Set(amount);
        }
        else
        {
            _money.Add(amount);
        }
        // Stored only after the cash was changed. It is saved at once so the next entry starts
        // from it.
        _settings.LastCustomAmount = amount;
        _settings.Save();
        EndEntry();
    }

    /// <summary>
    /// Shared by confirm and back/ESC. Entered text is discarded on every path.
    /// </summary>
    public void EndEntry()
    {
        _entry.End();
        _entryClosing = true;
        ShowCustomLabel();
    }

    private void FinishEntry()
    {
        _entryClosing = false;
        MenuBuilder.SetNavigationKeys(Root, true);
        Natives.SetPauseMenuDisabled(false);
        _setFastTicks(false);
    }
}
