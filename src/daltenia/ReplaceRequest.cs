/*
 * Holds two client identifiers, new and old, each with a numeric type code, plus extension objects
 * in a Collection the constructor allocates; ClearExtensions empties it and returns 0.
 */
using System.Runtime.InteropServices;

namespace daltenia {
    [ComVisible(true)]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    public class ReplaceRequest {
        public string NewClientID;
        public long NewClientIDType;
        public string OldClientID;
        public long OldClientIDType;
        public Collection Extensions;

        public ReplaceRequest()
            : base() {
            Extensions = new Collection();
        }
        public long AddExtension( object piItem ) {
            return Extensions.AddItem(piItem);
        }
        public long ClearExtensions()
        {
            Extensions.Clear();
            return 0;
        }
    }
}
