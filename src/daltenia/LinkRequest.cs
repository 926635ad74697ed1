/*
 * Carries a client identifier and a link identifier, each with a numeric type, plus extension
 * objects in a Collection the constructor allocates, so it exists before the first add.
 */
using System.Runtime.InteropServices;

namespace daltenia {
    [ComVisible(true)]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    public class LinkRequest {
        public string ClientID;
        public long ClientIDType;
        public string LinkID;
        public long LinkIDType;
        public Collection Extensions;

        public LinkRequest()
            : base() {
            Extensions = new Collection();
        }
        public long AddExtension( object piItem ) {
            return Extensions.AddItem(piItem);
        }
        public long ClearExtensions() {
            Extensions.Clear();
            return 0;
        }
    }
}
