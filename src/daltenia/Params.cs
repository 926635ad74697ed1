/*
 * Defines the plain name/value pair stored by Extension and a COM-visible list of strings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace daltenia {
    public class Params {
        public string Name;
        public string Value;

        public Params() {
        }
    }

    [ClassInterfaceAttribute( ClassInterfaceType.None )]
    [ComVisible(true)]
    public class StringCollection {
        private string[] mStr;

        public StringCollection() {
            mStr = new String[] { };
        }
        /// <summary>
        /// Copies into an array one slot longer and returns the new count, so each add costs time
        /// linear in the current size.
        /// </summary>
        public long AddItem( string str ) {
            string[] temp = new string[mStr.Length + 1];
            mStr.CopyTo( temp, 0 );
            temp[temp.Length - 1] = str;
            mStr = temp;
            return mStr.Length;
        }
        public long Clear() {
            mStr = new String[] { };
            return 0;
        }
        public long GetCount() {
            return mStr.Length;
        }
        /// <summary>
        /// An index outside 0 to count minus one throws IndexOutOfRangeException.
        /// </summary>
        public string GetItem( long nIndex ) {
            return mStr[nIndex];
        }
    }
}
