using System;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Localization;

namespace JalraNix.IVVaultMenu.Features
{
    /// <summary>
    /// GTA IV's Player.Money is an int holding $0..$999,999,999. Adding reads
    /// the balance, changes it, and writes it back.
    /// </summary>
    internal sealed class MoneyFeatures
    {
        private readonly Toast _toast;

        public MoneyFeatures(Toast toast)
        {
            _toast = toast;
        }

        public void Add(int amount)
        {
            GTA.Player player = GTA.Game.LocalPlayer;
            int balance = player.Money;
            int updated = MoneyMath.Add(balance, amount);

            // An unchanged balance means it was already at $999,999,999 or the amount was not
            // positive, so nothing is written and nothing is logged.
            if (updated == balance)
            {
                _toast.Say("toast.money.max");
                return;
            }

            player.Money = updated;
            _toast.Say("toast.money", MoneyMath.Format((long)updated - (long)balance));
            Log.Write("Added $" + (updated - balance));
        }

        /// <summary>Sets the balance to exactly amount (range validated upstream).</summary>
        public void Set(int amount)
        {
            GTA.Game.LocalPlayer.Money = amount;
            _toast.Say("toast.money.set", MoneyMath.Format(amount));
            Log.Write("Money set to $" + amount);
        }
    }

    /// <summary>The balance arithmetic, with no engine calls.</summary>
    internal static class MoneyMath
    {
        public const int Min = 1;
        public const int Max = 999999999;

        /// <summary>The amount as a number for display.</summary>
        public static string Format(long amount)
        {
            return Strings.Number(amount);
        }

        /// <summary>
        /// balance + amount, clamped at GTA IV's $999,999,999. An amount &lt;= 0
        /// leaves the balance alone.
        /// </summary>
        public static int Add(int balance, int amount)
        {
            // A balance already at or above the cap comes back unchanged, so this never lowers it.
            if (balance >= Max)
            {
                return balance;
            }
            // Summed as long so the sum cannot overflow int: 999,999,000 + 2,000 = 1,000,001,000,
            // which is clamped to 999,999,999.
            long updated = (long)balance + (long)Math.Max(0, amount);
            return (int)Math.Min((long)Max, updated);
        }

        /// <summary>Whether a typed value is acceptable for set money.</summary>
        public static bool IsValid(long amount)
        {
            // Min is 1, so zero and negative values are rejected.
            return amount >= Min && amount <= Max;
        }
    }
}
