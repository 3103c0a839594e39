using System.Collections.Generic;

namespace JalraNix.IVVaultMenu.Core
{
    /// <summary>
    /// Small collection helpers.
    /// </summary>
    internal static class CollectionExtensions
    {
        /// <summary>Converts each element to another type, in order.</summary>
        public static List<string> ConvertAll(this string[] source, System.Func<string, string> map)
        {
            // The list is sized from the source. A null source throws here because the method
            // reads its Length.
            var result = new List<string>(source.Length);
            foreach (string item in source) result.Add(map(item));
            return result;
        }
    }
}
