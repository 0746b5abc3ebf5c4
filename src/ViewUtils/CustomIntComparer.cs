/*
 * Non-generic comparer that orders objects by the integer each one maps to through a function
 * supplied by SetFunc. SetFunc must be called before any comparison.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace MediaController.ViewUtils
{
    class CustomIntComparer : IComparer
    {
        private Func<object, int> GetValue;

        public void SetFunc( Func<object, int> newFunc )
        {
            GetValue = newFunc;
        }

        #region IComparer Members

        public int Compare( object x, object y )
        {
            // Compare Single integer values
            return ( GetValue( x ) - GetValue( y ) );
        }


        #endregion
    }
}
