/*
 * Exposes an ID string and a decimal value to COM clients.
 */
using System.Runtime.InteropServices;

namespace SylaRia
{
    [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public class Payment
    {
        public string ID;
        public decimal Value;
    }
}
