/*
 * Provides a COM-visible list of objects held in an array that is swapped for a copy one slot
 * longer on each add.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace daltenia
{
    [ClassInterface(ClassInterfaceType.None), ComVisible(true)]
    public class Collection
    {
        Object[] obj;
        public Collection()
        {
            obj = new object[0];
        }
        public int AddItem(Object pObj)
        {
            Object[] buf = new object[obj.Length + 1];
            obj.CopyTo(buf, 0);
            buf[buf.Length - 1] = pObj;
            obj = buf;
            // The new count is also the added item's zero-based index plus one, so the first add
            // returns 1.
            return obj.Length;
        }
        public void Clear()
        {
            obj = new object[0];
        }

        public int GetCount()
        {
            return  obj.Length;
        }
        public Object GetItem(int nIndex)
        {
            // An index outside 0 to count minus one makes GetValue throw.
            return obj.GetValue(nIndex);
        }
    }
}
