/*
 * Plain holder pairing one Sale with request identifiers, timestamps, operation type, return code,
 * message and bonus amounts; its Sale field starts null.
 */
using System;

using System.IO.Compression;

namespace SylaRia
{
	public class Transaction
	{
		internal Sale Sale;
		internal string RequestID;
		internal DateTime DateTime;
		internal string OperationType;
		internal string TransactionID;
		internal DateTime Processed;
		internal int ReturnCode;
		internal string Message;
		internal decimal ChargedBonus;
		internal decimal ActiveChargedBonus;
		internal decimal WriteoffBonus;
		internal string TransactionReferenceID;
	}
}
