using System;
using System.Collections;

namespace MediaController.ViewUtils
{
    /// <summary>
    /// Sorts by a string taken from each item through the function passed to SetFunc.
    /// </summary>
    class CustomStringComparer : IComparer
    {
        private Func<object, string> GetValue;

        public void SetFunc( Func<object, string> newFunc )
        {
            GetValue = newFunc;
        }

        #region IComparer Members

        /// <summary>
        /// SetFunc must be called first. Compares with the current culture's rules.
        /// </summary>
        public int Compare( object x, object y )
        {
            return string.Compare( GetValue( x ), GetValue( y ) );
        }


        #endregion
    }
}
