/*
 * Plain data holders: a ChequeReference carries a number, a DateTime and a Pos made of four
 * strings.
 */
using System;
using System.Windows.Forms;

namespace SylaRia {
    internal class Pos {
        internal String Organization;
        internal String BusinessUnit;
        internal String POS;
        internal String orgName;
        public Pos() {

        }
    }
    internal class ChequeReference {
        internal Pos Pos;
        internal String Number;
        internal DateTime DateTime;

        public ChequeReference () {
            // Creating Pos up front lets callers set its fields directly without first checking
            // for null.
            Pos = new Pos();
        }

    }
}
