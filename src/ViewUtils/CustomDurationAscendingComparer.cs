using System;
using System.Collections;

namespace MediaController.ViewUtils
{
    /// <summary>
    /// Sorts by a duration taken from each item through the function passed to SetFunc, shortest
    /// first.
    /// </summary>
    class CustomDurationAscendingComparer : IComparer
    {
        private Func<object, TimeSpan> GetValue;

        public void SetFunc( Func<object, TimeSpan> newFunc )
        {
            GetValue = newFunc;
        }

        #region IComparer Members

        /// <summary>
        /// SetFunc must be called first.
        /// </summary>
        public int Compare( object x, object y )
        {
            return TimeSpan.Compare( GetValue( x ), GetValue( y ) );
        }


        #endregion
    }
}
