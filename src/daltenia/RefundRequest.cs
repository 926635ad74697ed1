/*
 * Describes a refund: the client and its identifier type, the amount and currency as strings, and
 * fields naming an earlier operation by ID, terminal, location and partner. Three separate
 * Collections hold payments, cheque lines and extensions. The constructor allocates all three;
 * each Add method forwards to its own Collection's AddItem and returns that result, and each Clear
 * method empties it and returns 0.
 */
using System.Runtime.InteropServices;

namespace daltenia {
    [ComVisible(true)]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    public class RefundRequest {
        public string ClientID;
        public long ClientIDType;
        public string Amount;
        public string Currency;
        public string OrigID;
        public string OrigTerminal;
        public string OrigLocation;
        public string OrigPartnerID;
        public Collection Payments;
        public Collection Cheque;
        public Collection Extensions;

        public RefundRequest()
            : base() {
            Payments = new Collection();
            Cheque = new Collection();
            Extensions = new Collection();
        }
        public long AddPaymentItem( object piItem ) {
            return Payments.AddItem(piItem);
        }
        public long AddChequeItem( object piItem ) {
            return Cheque.AddItem(piItem);
        }
        public long AddExtension(object piItem) {
            return Extensions.AddItem(piItem);
        }
        public long ClearPaymentItems() {
            Payments.Clear();
            return 0;
        }
        public long ClearChequeItems() {
            Cheque.Clear();
            return 0;
        }
        public long ClearExtensions() {
            Extensions.Clear();
            return 0;
        }
    }
}
