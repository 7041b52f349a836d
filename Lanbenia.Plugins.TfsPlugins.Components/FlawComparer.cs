using System.Collections.Generic;
using Lanbenia.Plugins.TfsPlugins.Components.Data;

namespace Lanbenia.Plugins.TfsPlugins.Components
{
    /// <summary>
    /// Flaw Comparer Class.
    /// </summary>
    public class FlawComparer : IComparer<Flaw>
    {
        /// <summary>
        /// Compare method to help sort flaws.
        /// </summary>
        /// <param name="x">Flaw 1 from the pair.</param>
        /// <param name="y">Flaw 2 from the pair.</param>
        /// <returns>Sort order.</returns>
        public int Compare(Flaw x, Flaw y)
        {
            // A null on either side falls through to return 0, so nulls count as equal to every
            // flaw and their place in a sorted list is not defined.
            if ((null != x) && (null != y))
            {
                // Orders by FlawId ascending only; two flaws with the same id compare as equal
                // whatever their other fields hold.
                if (x.FlawId > y.FlawId)
                {
                    return 1;
                }
                else if (x.FlawId < y.FlawId)
                {
                    return -1;
                }
            }

            // Reached when the ids are equal or when either argument is null.
            return 0;
        }
    }
}
