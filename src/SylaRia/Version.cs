/*
 * Holds a fixed version string and an sTermVersion field that starts null.
 */
using System;

namespace SylaRia {
    internal class Version {
        internal string sTermVersion;
        internal string sVersion = "1.2.2.3";
    }
}
