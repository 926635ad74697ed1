/*
 * Holds the result of a refund: transaction ID, cheque and operator message text, a nested
 * Transaction and four Collections for card info, formatted card info, payments and extensions.
 * The constructor creates the Transaction and every collection, so counts and item access work
 * without null checks on a fresh object. Each Get...At method fetches an item by index and casts
 * it to a fixed type, so a collection holding another type makes that call throw
 * InvalidCastException.
 */
using System.Runtime.InteropServices;

namespace daltenia {
    [ComVisible(true)]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    public class RefundResponse {
        public string TransactionID;
        public string ChequeMessage;
        public string OperatorMessage;
        public Transaction Transaction;
        public Collection CardInfo;
        public Collection FmtCardInfo;
        public Collection Payments;
        public Collection Extensions;

        public RefundResponse() : base() {
            this.Transaction = new Transaction();
            CardInfo = new Collection();
            FmtCardInfo = new Collection();
            Payments = new Collection();
            Extensions = new Collection();
        }
        public long GetCardInfoItemCount() {
            return CardInfo.GetCount();
        }
        public long GetFmtCardInfoItemCount() {
            return FmtCardInfo.GetCount();
        }
        public long GetExtensionCount() {
            return Extensions.GetCount();
        }
        public long GetPaymentItemCount() {
            return Payments.GetCount();
        }
        public CardInfoItem GetCardInfoItemAt( int nIndex ) {
            return (CardInfoItem)CardInfo.GetItem(nIndex);
        }
        public FmtCardInfoItem GetFmtCardInfoItemAt( int nIndex ) {
            return (FmtCardInfoItem)FmtCardInfo.GetItem(nIndex);
        }
        public ChequeItem GetPaymentItemAt( int nIndex ) {
            return (ChequeItem)Payments.GetItem(nIndex);
        }
        public Extension GetExtensionAt(int nIndex) {
            return (Extension)Extensions.GetItem(nIndex);
        }
    }
}
