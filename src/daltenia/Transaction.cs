/*
 * Records one transaction's ID, terminal, location, partner, client and its type, a date-time kept
 * as text rather than System.DateTime, and extension objects. The constructor allocates the
 * Collection; adds and counts forward to it, and GetExtensionAt casts the stored object to
 * Extension, throwing InvalidCastException for any other type.
 */
using System;
using System.Runtime.InteropServices;
using daltenia;

namespace daltenia {
    [ComVisible(true)]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    public class Transaction {
        public string ID;
        public string Terminal;
        public string Location;
        public string PartnerID;
        public string ClientID;
        public long ClientIDType;
        public string DateTime;
        public daltenia.Collection Extensions;

        public Transaction() : base() {
            Extensions = new daltenia.Collection();
        }
        public long AddExtension( object piItem ) {
            return Extensions.AddItem(piItem);
        }
        public long ClearExtensions() {
            Extensions.Clear();
            return 0;
        }
        public long GetExtensionCount() {
            return Extensions.GetCount();
        }
        public Extension GetExtensionAt(int nIndex) {
            return (Extension)Extensions.GetItem(nIndex);
        }
    }
}
