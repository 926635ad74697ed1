/*
 * Holds one extension as a type string, a criticality number and an ordered list of name/value
 * parameters. Each add replaces the parameter array with a copy one slot longer, so indexes follow
 * insertion order. Lookup by name scans from the start.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace daltenia {
    [ComVisible(true)]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    public class Extension {
        public string Type;
        public long Critical;
        internal Params[] Params;

        public Extension()
            : base() {
            Params = new Params[] { };
        }

        /// <summary>
        /// Returns the new count, for example 3 after adding to two existing parameters; duplicate
        /// names are kept rather than replaced.
        /// </summary>
        public long AddParam(string Name, string Value) {
            Params[] tempParams = new Params[Params.Length + 1];
            Params.CopyTo(tempParams, 0);
            tempParams[tempParams.Length - 1] = new Params();

            tempParams[tempParams.Length - 1].Name = Name;
            tempParams[tempParams.Length - 1].Value = Value;

            this.Params = tempParams;

            return Params.Length;
        }

        public long ClearParams() {
            Params = new Params[] { };
            return 0;
        }
        public string GetParamName(long nIndex) {
            return Params[nIndex].Name;
        }
        public long GetParamCount() {
            return Params.Length;
        }
        public string GetParamValue(long nIndex) {
            return Params[nIndex].Value;
        }
        /// <summary>
        /// The first matching name wins, and an absent name yields an empty string.
        /// </summary>
        public string GetParamByName(string Name) {
            string res = "";
            for (int i = 0; i < Params.Length; i++)
            {
                if (Params[i].Name == Name)
                {
                    res = Params[i].Value;
                    break;
                }
            }

            return res;
        }
    }
}
