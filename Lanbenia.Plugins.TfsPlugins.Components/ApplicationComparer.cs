namespace Lanbenia.Plugins.TfsPlugins.Components
{
    using System.Collections.Generic;

    /// <summary>
    /// This class would be used to compare two applications 
    /// </summary>
    public class ApplicationComparer : IComparer<Data.Application>
    {
        #region IComparer<Application> Members

        /// <summary>
        /// Compares two applications by their application id
        /// </summary>
        /// <param name="x">Application x.</param>
        /// <param name="y">Application y.</param>
        /// <returns>
        /// Returns 1, -1 or 0 depending on the order of the application ids
        /// </returns>
        public int Compare(Data.Application x, Data.Application y)
        {
            // Any null argument compares as equal to everything, so in a sort nulls end up
            // wherever the algorithm leaves them.
            if (x != null && y != null)
            {
                if (x.ApplicationId > y.ApplicationId)
                {
                    return 1;
                }

                if (x.ApplicationId < y.ApplicationId)
                {
                    return -1;
                }
            }

            // Equal ids, or a null on either side, give 0.
            return 0;
        }

        #endregion
    }
}
