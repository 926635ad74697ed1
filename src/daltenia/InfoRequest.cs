/*
 * InfoRequest carries a client identifier and two collections, cheque items and extensions. They
 * are filled through the Add methods and emptied by Clear methods that return 0. ChequeItem
 * describes one cheque line, which winpcx.GetInfo_V1 and AuthPoints turn into SylaRia.Item
 * entries, reading Amount as hundredths.
 */
using System;
using System.Runtime.InteropServices;

namespace daltenia
{
    [ClassInterface(ClassInterfaceType.None), ComVisible(true)]
    public class InfoRequest
    {
        public string ClientID;
        public Int64 ClientIDType;
        public Collection Extensions;
        public Collection Cheque;
        /// <summary>
        /// Both collections are created here, so the Add and Clear methods never see a null
        /// collection.
        /// </summary>
        public InfoRequest()
        {
            Extensions = new Collection();
            Cheque = new Collection();
        }
        public Int64 AddChequeItem(Object piItem)
        {
            return Cheque.AddItem(piItem);

        }

        public Int64 AddExtension(object piItem)
        {
            return Extensions.AddItem(piItem);

        }
        public Int64 ClearChequeItems()
        {
            Cheque.Clear();
            return 0;

        }
        public Int64 ClearExtensions()
        {
            Extensions.Clear();
            return 0;

        }
    }
    [ClassInterface(ClassInterfaceType.None), ComVisible(true)]
    public class ChequeItem
    {
        public String Product;
        public Double Quantity;
        public String Amount;
    }
}
