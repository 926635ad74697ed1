/*
 * Request containers for the winpcx operations. AuthRequest holds a client identifier, amount and
 * currency plus three collections (payment, cheque and extension items) that the Add methods
 * append to and the Clear methods empty. PaymentItem pairs a pay-means code with an amount, both
 * kept as strings.
 */
using System;
using System.Runtime.InteropServices;

namespace daltenia
{
    [ClassInterface(ClassInterfaceType.None), ComVisible(true)]
    public class AuthRequest
    {
        public String ClientID;
        public Int32 ClientIDType;
        public String Amount;
        public String Currency;
        public Collection Payment;
        public Collection Cheque;
        public Collection Extensions;
        /// <summary>
        /// The constructor creates all three collections, so the Add and Clear methods and
        /// winpcx.AuthPoints can use them without null checks.
        /// </summary>
        public AuthRequest()
        {
            Payment = new Collection();
            Cheque = new Collection();
            Extensions = new Collection();
        }
        public int AddPaymentItem(Object piItem)
        {
            return Payment.AddItem(piItem);

        }

        public int AddChequeItem(Object piItem)
        {
            return Cheque.AddItem(piItem);

        }

        public int AddExtension(object piItem)
        {
            return Extensions.AddItem(piItem);
        }
        /// <summary>
        /// Each Clear method returns 0 whenever it returns normally.
        /// </summary>
        public int ClearPaymentItems()
        {
            Payment.Clear();
            return 0;
        }

        public int ClearChequeItems()
        {
            Cheque.Clear();
            return 0;

        }
        public int ClearExtensions()
        {
            Extensions.Clear();
            return 0;

        }

    }

    [ClassInterface(ClassInterfaceType.None), ComVisible(true)]
    public class PaymentItem
    {
        /// <summary>
        /// winpcx.AuthPoints treats PayMeans "P" and "N" specially and parses Amount as an integer
        /// in hundredths.
        /// </summary>
        public String PayMeans;
        public String Amount;
    }
}
