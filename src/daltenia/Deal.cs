/*
 * Declares classes visible to COM, each with no generated class interface, so COM clients reach
 * them only through late binding or interfaces they implement. FmtCardInfoItem alone declares a
 * member.
 */
using System.Runtime.InteropServices;

namespace daltenia
{
    [ClassInterface(ClassInterfaceType.None), ComVisible(true)]
    public class FmtCardInfoItem
    {
        /// <summary>
        /// A public field, so COM clients can both read and set the name.
        /// </summary>
        public string Name;
    }
    [ClassInterface(ClassInterfaceType.None), ComVisible(true)]
    public class InfoDeals
    {
    }
    [ClassInterface(ClassInterfaceType.None), ComVisible(true)]
    public class AuthDealsRequest
    {
    }
    [ClassInterface(ClassInterfaceType.None), ComVisible(true)]
    public class Deal
    {
    }
    [ClassInterface(ClassInterfaceType.None), ComVisible(true)]
    public class DirectRequest
    {
    }
    [ClassInterface(ClassInterfaceType.None), ComVisible(true)]
    public class IssueDealRequest
    {
    }
    [ClassInterface(ClassInterfaceType.None), ComVisible(true)]
    public class IssueDealResponse
    {
    }
}
