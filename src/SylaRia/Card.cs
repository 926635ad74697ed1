/*
 * Holds a card's number, hash and several decimal amounts as plain fields, with no logic of its
 * own.
 */
namespace SylaRia {
    internal class Card {
        internal string CardNumber;
        internal string CardHash;
        internal decimal CardBalance;
		internal decimal CardActiveBalance;
        internal decimal CardSumm;
        internal decimal CardDiscount;
        internal decimal CardSummDiscounted;
        internal decimal dBalance;
    }
}
