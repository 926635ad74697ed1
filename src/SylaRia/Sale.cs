/*
 * Holds one sale's data as plain internal fields: point of sale, card, number, sums and discounts,
 * bonus and payment amounts, item and payment arrays, and a cheque reference.
 */
using System.IO.Compression;

namespace SylaRia
{
	internal class Sale
	{
		internal Pos Pos;
		internal Card Card;
		internal string Number;
		internal decimal Summ;
		internal decimal Discount;
		internal decimal SummDiscounted;
		internal decimal PaidByBonus;
		internal decimal AvailablePayment;
		internal Item[] Items;
		internal Payment[] Payments;
		internal ChequeReference ChequeReference;
		internal decimal dBonus = 0;
		internal decimal dCash = 0;
		internal decimal dMaxDiscount = 0;

		/// <summary>
		/// Gives every reference field an empty object or zero-length array, so Items and Payments
		/// are never null unless reassigned.
		/// </summary>
		public Sale()
		{
			Pos = new Pos();
			Card = new Card();
			Items = new Item[0];
			Payments = new Payment[0];
			ChequeReference = new ChequeReference();
		}
	}
	
	
}
