/*
 * Adapts a SylaRia object to a COM-visible, PCX-style points interface, as GetErrorMessage's texts
 * name it. Init creates the SylaRia object in lc, and GetInfo, GetInfo_V1, AuthPoints, Reverse,
 * Refund, Flush, GetVersion and Finalize all use it, so Init must run first. Requests arrive as
 * plain objects cast to AuthRequest, InfoRequest, Transaction or RefundRequest. Results are
 * written into a caller-supplied AuthResponse or RefundResponse as messages, transaction data and
 * CardInfoItem entries. Amounts travel as integer strings in hundredths, divided by 100 into
 * decimals for SylaRia and multiplied back by 100 with truncation to int.
 */
using System;
using System.Runtime.InteropServices;

namespace daltenia
{
    /// <summary>
    /// The attributes expose the class to COM without an automatically generated class interface.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public class winpcx
    {
        /// <summary>
        /// Null until the first Init call; any method that dereferences it throws
        /// NullReferenceException if Init has not run.
        /// </summary>
        internal SylaRia.SylaRia lc;
        public string ConnectionString;
		/// <summary>
		/// Terminal, Location and PartnerID are copied into ars.Transaction by AuthPoints whenever
		/// it fills in a transaction.
		/// </summary>
		public string Terminal;
		public string Location;
		public string PartnerID;
		public long FlushTimeout;
		public int BackgndFlushPeriod;
		public int ConnectTimeout;
        public int SendRecvTimeout;
		public string ProxyHost;
		public long ProxyPort;
        public string ProxyUserId;
		public string ProxyUserPass;
		public string CertSubjectName;
		public string CertIssuerName;
		public string CertFilePath;
		public string KeyFilePath;
		public string KeyPassword;

        /// <summary>
        /// Creates and initialises the SylaRia object only on the first call. Later calls find lc
        /// set and return 0 without touching it.
        /// </summary>
        public int Init()
        {
            if (lc == null)
            {
                lc = new SylaRia.SylaRia();
                lc.SetWorkDir(@"c:\temp");
                lc.Init();
            }
            return 0;
        }


        /// <summary>
        /// Closes the SylaRia object but leaves lc set, so a following Init sees a non-null lc and
        /// does not create a new one. Calling it before Init throws NullReferenceException.
        /// </summary>
        public long Finalize()
        {
            lc.Close();
            return 0;
        }


        /// <summary>
        /// Reads the card balance for ClientID and appends five CardInfoItem entries with Relation
        /// "T" to the AuthResponse passed as arsObj. Any other object type makes the cast throw.
        /// Only the AB and BNS values come from SylaRia; CS, A_DATE and E_DATE are constants.
        /// </summary>
        public int GetInfo(String ClientID, long ClientIDType, object arsObj)
        {
            AuthResponse ars = (AuthResponse)arsObj;
            int Balance = lc.GetBalance100(ClientID);
            daltenia.CardInfoItem CardInfo;
            // Negative balances are error codes: -1 and -2 both give 1, and -3 gives -214, all
            // codes that GetErrorMessage has texts for. Any other negative value matches no case
            // and falls through to the normal path.
            if (Balance < 0)
                switch (Balance)
                {
                    case -1:
                        return 1;
                    case -2:
                        return 1;
                    case -3:
                        return -214;

                }
            // The transaction is fetched after GetBalance100, and its Sale.Card.CardActiveBalance
            // supplies both balance entries.
            SylaRia.Transaction response = lc.GetTransaction();

            CardInfo = new CardInfoItem();
            CardInfo.Name = "AB";
            // AB holds CardActiveBalance.ToString() unscaled, while BNS converts it to hundredths
            // and truncates, so a balance of 12.345 yields BNS "1234".
            CardInfo.Value = response.Sale.Card.CardActiveBalance.ToString();
            CardInfo.Type = "S";
            CardInfo.Relation = "T";
            ars.CardInfo.AddItem(CardInfo);

            CardInfo = new CardInfoItem();
            CardInfo.Name = "BNS";
            CardInfo.Value = ((int)(response.Sale.Card.CardActiveBalance * 100)).ToString();
            CardInfo.Type = "S";
            CardInfo.Relation = "T";
            ars.CardInfo.AddItem(CardInfo);

            CardInfo = new CardInfoItem();
            CardInfo.Name = "CS";
            CardInfo.Value = "A";
            CardInfo.Type = "S";
            CardInfo.Relation = "T";
            ars.CardInfo.AddItem(CardInfo);

            CardInfo = new CardInfoItem();
            CardInfo.Name = "A_DATE";
            CardInfo.Value = "20000101000000";
            CardInfo.Type = "S";
            CardInfo.Relation = "T";
            ars.CardInfo.AddItem(CardInfo);

            CardInfo = new CardInfoItem();
            CardInfo.Name = "E_DATE";
            CardInfo.Value = "20301231000000";
            CardInfo.Type = "S";
            CardInfo.Relation = "T";
            ars.CardInfo.AddItem(CardInfo);

            return 0;
        }


        /// <summary>
        /// Linear search of a Collection passed as object; the cast throws if it is not a
        /// Collection or if an item is not a CardInfoItem. Returns the first item whose Name, Type
        /// and Relation all equal the arguments by ordinal comparison, or null when none matches or
        /// the collection is empty.
        /// </summary>
        public CardInfoItem FindCardInfoItem(object ciiObj, String Name, String Type, String Relation)
        {
            Collection c = (Collection)ciiObj;
            int count = c.GetCount();
            for (int i = 0; i < count; i++)
            {
                CardInfoItem cii = (CardInfoItem)c.GetItem(i);
                if (cii.Name == Name && cii.Type == Type &&
                    cii.Relation == Relation)
                {
                    return cii;
                }
            }

            return null;
        }


        /// <summary>
        /// Balance query that takes the cheque into account. Each ChequeItem becomes a
        /// SylaRia.Item, and the SylaRia result, scaled to hundredths, goes into ars as a message,
        /// MaxChequePoints and five CardInfoItem entries with Relation "N". Returns -1 on a
        /// negative result and 0 otherwise.
        /// </summary>
        public int GetInfo_V1(Object irObj, Object arsObj )
        {
            InfoRequest ir = (InfoRequest)irObj;
            AuthResponse ars = (AuthResponse)arsObj;
            long ChequeItemsCount = ir.Cheque.GetCount();
            SylaRia.Item[] Items = new SylaRia.Item[ChequeItemsCount];
            for (int i = 0; i < ChequeItemsCount; i++)
            {
                ChequeItem CI = (ChequeItem)ir.Cheque.GetItem(i);
                Items[i] = new SylaRia.Item();
                // Positions are numbered from 1. With Amount "1250" and Quantity 2, this gives
                // Summ 12.50, Price 6.25 and SummDiscounted 12.50, since no discount is applied
                // here.
                Items[i].PositionNumber = i + 1;
                Items[i].Article = CI.Product;
                Items[i].Summ = (decimal)((Convert.ToDouble(CI.Amount) / 100));
                Items[i].Quantity = (decimal)CI.Quantity;
                // A Quantity of 0 makes this decimal division throw DivideByZeroException.
                Items[i].Price = Items[i].Summ /  Items[i].Quantity;
                Items[i].SummDiscounted = Items[i].Summ;
            }
            Int32 BalanceMax;
            // With cheque lines, the itemised ChequeItems call is used; with none, Cheque is
            // called with a fixed 100000000 amount. Both pass "1" and "get", and the decimal
            // result is scaled and truncated, so 123.456 becomes 12345.
            if (ChequeItemsCount > 0)
                BalanceMax = (int)(this.lc.ChequeItems(ir.ClientID, "1", "get", Items) * 100);
            else
                BalanceMax = (int)(this.lc.Cheque(ir.ClientID, "1", 100000000m, "get") * 100);
            lc.lct.WriteLog("GetInfoResultBalanceRequest: " + BalanceMax.ToString());
            // A negative result returns before ars is touched, so the response stays as the caller
            // created it.
            if (BalanceMax < 0)
            {
                return -1;
            }
            SylaRia.Transaction response = lc.GetTransaction();
            ars.TransactionID = response.TransactionID;
            // Shows the balance back in units, so BalanceMax 12345 gives "123.45", with the
            // decimal separator of the current culture.
            ars.OperatorMessage = "Баланс карты: " + Convert.ToString(BalanceMax / 100.0);
            ars.ChequeMessage = "";
            lc.lct.WriteLog("GetInfo: Begin Fill Items");
            // BNS and AB both carry BalanceMax in hundredths here, unlike GetInfo, where AB is the
            // unscaled card balance. EAN13 echoes the request's ClientID.
            CardInfoItem CardInfo = new CardInfoItem();
            CardInfo.Name = "BNS";
            CardInfo.Value = BalanceMax.ToString();
            CardInfo.Type = "S";
            CardInfo.Relation = "N";
            ars.CardInfo.AddItem(CardInfo);

            CardInfo = new CardInfoItem();
            CardInfo.Name = "CS";
            CardInfo.Value = "A";
            CardInfo.Type = "S";
            CardInfo.Relation = "N";
            ars.CardInfo.AddItem(CardInfo);

            CardInfo = new CardInfoItem();
            CardInfo.Name = "BNS_DELAY";
            CardInfo.Value = "0";
            CardInfo.Type = "S";
            CardInfo.Relation = "N";
            ars.CardInfo.AddItem(CardInfo);

            CardInfo = new CardInfoItem();
            CardInfo.Name = "AB";
            CardInfo.Value = BalanceMax.ToString();
            CardInfo.Type = "S";
            CardInfo.Relation = "N";
            ars.CardInfo.AddItem(CardInfo);

            CardInfo = new CardInfoItem();
            CardInfo.Name = "EAN13";
            CardInfo.Value = ir.ClientID;
            CardInfo.Type = "S";
            CardInfo.Relation = "N";
            ars.CardInfo.AddItem(CardInfo);

            lc.lct.WriteLog("GetInfo: End Fill Items");
            ars.MaxChequePoints = BalanceMax.ToString();
            // The response takes the request's own Collection objects by reference, so later
            // changes through either object show through the other.
            ars.Cheque = ir.Cheque;
            ars.Extensions = ir.Extensions;
            return 0;
        }


        /// <summary>
        /// Processes a purchase. Payment items are scanned first: a "P" item ends the call through
        /// a balance check, otherwise the "N" amount becomes the write-off. Then cheque lines and
        /// the RECEIPT parameter are collected, the purchase is sent to SylaRia, the write-off is
        /// applied and the response is filled. Returns 0 on success, -151 when a "P" amount exceeds
        /// the balance, -1 without a receipt, and 1 when the purchase or write-off result is
        /// negative.
        /// </summary>
        public int AuthPoints(object arqObj, object arsObj)
        {
            AuthRequest arq = (AuthRequest)arqObj;
            AuthResponse ars = (AuthResponse)arsObj;

            long PaymentItemsCount = arq.Payment.GetCount();
            int WriteOff = 0;
            int TotalSumm = 0;
            int Bonus;
            string Receipt = "";

            // Order matters here: the first "P" item returns from the method, so items after it,
            // cheque lines and extensions are never read.
            for (int i = 0; i < PaymentItemsCount; i++)
            {
                PaymentItem PI = (PaymentItem)arq.Payment.GetItem(i);
                if (PI.PayMeans == "P")
                {
                    // The balance is fetched with an empty receipt and a fixed 100000000 amount,
                    // then scaled to hundredths. A balance of 50.00 gives 5000, which allows a "P"
                    // amount of "5000" but rejects "5001".
                    int MaxPoints = (int)(this.lc.Cheque(arq.ClientID, "", 100000000m, "get") * 100);
                    ars.MaxChequePoints = MaxPoints.ToString();
                    if (MaxPoints >= Convert.ToInt32(PI.Amount))
                    {
                        // On success, only the transaction fields and three CardInfoItem entries
                        // are set; AB is reported as "0" and BNS as the card balance in
                        // hundredths.
                        SylaRia.Transaction response = lc.GetTransaction();
                        ars.Transaction.ID = response.TransactionID;
                        ars.Transaction.Location = this.Location;
                        ars.Transaction.Terminal = this.Terminal;
                        ars.Transaction.PartnerID = this.PartnerID;
                        ars.Transaction.ClientID = arq.ClientID;
                        ars.Transaction.ClientIDType = arq.ClientIDType;
                        ars.Transaction.DateTime = response.DateTime.ToString("yyyyMMddHHmmss");
                        ars.TransactionID = response.TransactionID;
                        CardInfoItem CardInfo = new CardInfoItem();
                        CardInfo.Name = "AB";
                        CardInfo.Value = "0";
                        CardInfo.Type = "S";
                        CardInfo.Relation = "T";
                        ars.CardInfo.AddItem(CardInfo);

                        CardInfo = new CardInfoItem();
                        CardInfo.Name = "BNS";
                        CardInfo.Value = ((int)(response.Sale.Card.CardActiveBalance * 100)).ToString();
                        CardInfo.Type = "S";
                        CardInfo.Relation = "T";
                        ars.CardInfo.AddItem(CardInfo);

                        CardInfo = new CardInfoItem();
                        CardInfo.Name = "CS";
                        CardInfo.Value = "A";
                        CardInfo.Type = "S";
                        CardInfo.Relation = "T";
                        ars.CardInfo.AddItem(CardInfo);
                        ars.Cheque = arq.Cheque;
                        ars.Extensions = arq.Extensions;
                        return 0;
                    }
                    else
                    {
                        // Both messages get GetErrorMessage's text for -151; MaxChequePoints has
                        // already been set above and no transaction data is copied.
                        ars.OperatorMessage = this.GetErrorMessage(-151);
                        ars.ChequeMessage = this.GetErrorMessage(-151);
                        return -151;
                    }
                }
                // Each "N" item overwrites WriteOff rather than adding to it, so with two "N"
                // items only the last amount is written off. Convert.ToInt32 throws
                // FormatException on a string such as "12.50" and returns 0 for null.
                if (PI.PayMeans == "N")
                {
                    WriteOff = Convert.ToInt32(PI.Amount);
                    TotalSumm += Convert.ToInt32(PI.Amount);
                    continue;
                }
                else
                {
                    TotalSumm += Convert.ToInt32(PI.Amount);
                    continue;
                }
            }
            // Uses the same conversion as GetInfo_V1: Amount in hundredths becomes decimal units
            // and Price is Summ divided by Quantity, which throws DivideByZeroException for a
            // Quantity of 0.
            long ChequeItemsCount = arq.Cheque.GetCount();
            SylaRia.Item[] Items = new SylaRia.Item[ChequeItemsCount];
            for (int i = 0; i < ChequeItemsCount; i++)
            {
                ChequeItem CI = (ChequeItem)arq.Cheque.GetItem(i);
                Items[i] = new SylaRia.Item();
                Items[i].PositionNumber = i + 1;
                Items[i].Article = CI.Product;
                Items[i].Summ = (decimal)((Convert.ToDouble(CI.Amount) / 100));
                Items[i].Quantity = (decimal)CI.Quantity;
                Items[i].Price = Items[i].Summ / Items[i].Quantity;
                Items[i].SummDiscounted = Items[i].Summ;
            }
            // Only extensions of type PURCHASE_EXT_PARAMS are searched for a RECEIPT parameter,
            // and if several carry one, the last value read wins. Every extension type and every
            // parameter read is written to the SylaRia log.
            long ExtensionsCount = arq.Extensions.GetCount();
            for (int i = 0; i < ExtensionsCount; i++)
            {
                Extension ext = (Extension)arq.Extensions.GetItem(i);
                lc.lct.WriteLog("Extentions: " + ext.Type);
                if (ext.Type == "PURCHASE_EXT_PARAMS")
                {
                    long ParamCount = ext.GetParamCount();
                    for (long nParam = 0; nParam < ParamCount; nParam++)
                    {
                        String Name = ext.GetParamName(nParam);
                        String Value = ext.GetParamValue(nParam);
                        lc.lct.WriteLog("Params: " + Name + Value);
                        if (Name == "RECEIPT")
                        {
                            Receipt = Value;
                        }
                    }
                }
            }
            
            // Without a RECEIPT value, the method returns -1 before any purchase call, leaving ars
            // unchanged.
            if (Receipt == String.Empty)
                return -1;
            Int32 Balance;
            // With cheque lines, the receipt's items are sent; otherwise the request Amount in
            // hundredths is sent as a total, so Amount "1999" becomes 19.99.
            if (ChequeItemsCount > 0)
                Balance = (int)(this.lc.ChequeItems(arq.ClientID, Receipt, "get", Items) * 100);
            else
            {
                int Summ = Convert.ToInt32(arq.Amount);
                Balance = (int)(this.lc.Cheque(arq.ClientID, Receipt, Summ / 100m, "get") * 100);
            }
            if (Balance >= 0)
            {
                ars.MaxChequePoints = Balance.ToString();
                // The write-off runs only after a non-negative purchase result, through the
                // single-argument Cheque overload. WriteOff is converted to units, so 500 becomes
                // 5, and it stays 0 when no "N" item was present.
                Bonus = (int)(this.lc.Cheque((decimal)(WriteOff / 100.0)) * 100);
                // The transaction is read after both SylaRia calls; its ActiveChargedBonus and
                // WriteoffBonus feed the message below.
                SylaRia.Transaction response = lc.GetTransaction();
                ars.Transaction.ID = response.TransactionID;
                ars.Transaction.Location = this.Location;
                ars.Transaction.Terminal = this.Terminal;
                ars.Transaction.PartnerID = this.PartnerID;
                ars.Transaction.ClientID = arq.ClientID;
                ars.Transaction.ClientIDType = arq.ClientIDType;
                ars.Transaction.DateTime = response.DateTime.ToString("yyyyMMddHHmmss");
                ars.TransactionID = response.TransactionID;
                String Buf;
                Buf = "На Карту Программа \"БОНУС ПЛЮС\"\r\n";
                Buf += "№ " + arq.ClientID + "\r\n";
                Buf += "Начислено баллов: " + response.ActiveChargedBonus + "\r\n";
                // The written-off line is added only when WriteoffBonus is positive, and it
                // carries no trailing line break.
                if (response.WriteoffBonus > 0)
                    Buf += "Списано баллов: " + response.WriteoffBonus;
                ars.OperatorMessage = Buf;
                ars.ChequeMessage = Buf;
                CardInfoItem CardInfo = new CardInfoItem();
                CardInfo.Name = "BNS";
                CardInfo.Value = ((int)(response.Sale.Card.CardActiveBalance * 100)).ToString();
                CardInfo.Type = "S";
                CardInfo.Relation = "T";
                ars.CardInfo.AddItem(CardInfo);

                CardInfo = new CardInfoItem();
                CardInfo.Name = "CS";
                CardInfo.Value = "A";
                CardInfo.Type = "S";
                CardInfo.Relation = "T";
                ars.CardInfo.AddItem(CardInfo);

                CardInfo = new CardInfoItem();
                CardInfo.Name = "AB";
                CardInfo.Value = response.Sale.Card.CardActiveBalance.ToString();
                CardInfo.Type = "S";
                CardInfo.Relation = "T";
                ars.CardInfo.AddItem(CardInfo);
                ars.Cheque = arq.Cheque;
                ars.Extensions = arq.Extensions;
                // The response is filled in full before this check, so a negative write-off result
                // still leaves transaction data and messages in ars while the method returns 1.
                if (Bonus >= 0)
                    return 0;
                else
                    return 1;
            }
            else
            {
                // A negative purchase result sets MaxChequePoints to "0" and sends the same error
                // text to operator and cheque; no transaction data is set.
                ars.MaxChequePoints = "0";
                String BufOp = "Ошибка начисления баллов\r\n";
                BufOp += "На Карту Программа \"БОНУС ПЛЮС\"\r\n";
                BufOp += "№ " + arq.ClientID + "\r\n";
                ars.OperatorMessage = BufOp;
                ars.ChequeMessage = BufOp;
                return 1;
            }
        }


        /// <summary>
        /// Delegates to AuthPoints with the same request and response objects.
        /// </summary>
        public int AuthPoints_V1( object arqObj, object arsObj, Int64 nFlags)
        {
            return this.AuthPoints( arqObj, arsObj);
        }

        /// <summary>
        /// Cancels the transaction named by the Transaction's ClientID and ID and maps SylaRia's
        /// result through PcxCode.
        /// </summary>
        public int Reverse(object tObj)
        {
            Transaction t = (Transaction)tObj;
            return PcxCode(lc.CancelTransaction(t.ClientID, t.ID));
        }

        /// <summary>
        /// Код PCX по коду ошибки SylaRia
        /// </summary>
        private int PcxCode(decimal Return)
        {
            // Truncates the decimal toward zero, then maps -1 to 1, -2 to -212 and -3 to -214. Any
            // other value, positive or negative, yields 0. GetInfo uses its own mapping, where -2
            // gives 1 instead of -212.
            switch ((int)Return)
            {
                case -1:
                    return 1;
                case -2:
                    return -212;
                case -3:
                    return -214;
            }
            return 0;
        }



        public int Reverse_V1( Object tObj, Int64 nFlags )
        {
             return this.Reverse( tObj);
        }


        /// <summary>
        /// Sends a goods return with the request's ClientID, OrigID, Amount converted from
        /// hundredths, and the RECEIPT read from the last PURCHASE_EXT_PARAMS extension, which
        /// stays empty if there is none. TransactionID and both messages are copied from lc after
        /// the call, whatever its outcome, and the result is mapped by PcxCode.
        /// </summary>
        public Int64 Refund(object rrqObj, object rrsObj)
        {
            RefundRequest rrq = (RefundRequest)rrqObj;
            RefundResponse rrs = (RefundResponse)rrsObj;
            string Receipt = "";
            for (int i = 0; i < rrq.Extensions.GetCount(); i++)
            {
                Extension ext = (Extension)rrq.Extensions.GetItem(i);
                if (ext.Type == "PURCHASE_EXT_PARAMS")
                    Receipt = ext.GetParamByName("RECEIPT");
            }
            // Amount "2500" is sent as 25; a non-integer Amount string makes Convert.ToInt32 throw
            // FormatException.
            decimal Return = lc.GoodsReturn(rrq.ClientID, Receipt, Convert.ToInt32(rrq.Amount) / 100m, rrq.OrigID, DateTime.MinValue);
            rrs.TransactionID = lc.GetTransactionID();
            rrs.OperatorMessage = lc.GetMessage();
            rrs.ChequeMessage = lc.GetMessage();
            return PcxCode(Return);
        }



        public Int64 Refund_V1( Object rrqObj, Object rrsObj, Int64 nFlags)
        {
             return this.Refund( rrqObj, rrsObj);
        }


        /// <summary>
        /// Maps a result code to a fixed Russian text; any code without a case, such as 3 or -999,
        /// gets the generic default. Of the codes this class returns (1, 0, -1, -151, -212, -214),
        /// only -1 falls to the default.
        /// </summary>
        public String GetErrorMessage( long errCode )
        {
            string Message = "";

            switch (errCode)
            {
                case 2:
                    Message = "Сеанс связи с ПЦ выполнен успешно, но истек лимит времени";
                    break;
                case 1:
                    Message = "Не удалось выполнить операцию по причине отсутствия доступа к ПЦ";
                    break;
                case 0:
                    Message = "Функция выполнена успешно";
                    break;
                case -136:
                    Message = "Счет карты заблокирован";
                    break;
                case -137:
                    Message = "Набор счетов уже используется";
                    break;
                case -141:
                    Message = "Начисление по акции невозможно";
                    break;
                case -151:
                    Message = "Сумма списания превышает остаток на счете карты";
                    break;
                case -152:
                    Message = "Недопустимое списание";
                    break;
                case -157:
                    Message = "Карта ограничена. Списание запрещено";
                    break;
                case -162:
                    Message = "Карта заблокирована";
                    break;
                case -163:
                    Message = "Карта не активирована";
                    break;
                case -164:
                    Message = "Карта просрочена";
                    break;
                case -165:
                    Message = "Карта уже активирована";
                    break;
                case -171:
                    Message = "Превышен лимит";
                    break;
                case -172:
                    Message = "Сервис временно недоступен";
                    break;
                case -181:
                    Message = "Невозможно погасить купон(ы)";
                    break;
                case -203:
                    Message = "Неизвестный идентификатор партнера";
                    break;
                case -212:
                    Message = "Транзакция с указанным идентификатором не найдена";
                    break;
                case -214:
                    Message = "Неизвестная (незарегистрированная в ПЦ) карта";
                    break;
                case -258:
                    Message = "Неизвестный терминал (касса)";
                    break;
                case -294:
                    Message = "Транзакция с таким идентификатором уже зарегистрирована в ПЦ для данного POS.";
                    break;
                case -321:
                    Message = "Плохой формат известного расширения";
                    break;
                case -320:
                    Message = "Неизвестное критическое расширение в запросе";
                    break;
                case -330:
                    Message = "Некорректное значение аргумента операции";
                    break;
                case -340:
                    Message = "Запрошенная операция не поддерживается ПЦ";
                    break;
                case -389:
                    Message = "Ошибка аутентификации";
                    break;
                case -479:
                    Message = "Ошибка SSL при подключении к ПЦ. ";
                    break;
                case -481:
                    Message = "Истек таймаут при подключении к ПЦ";
                    break;

                case -509:
                    Message = "Истек таймаут при ожидании ответа от ПЦ";
                    break;
                case -518:
                    Message = "Неверный формат сертификата";
                    break;
                case -519:
                    Message = "Не найден заданный сертификат";
                    break;
                case -525:
                    Message = "PCX уже был инициализирован";
                    break;
                case -529:
                    Message = "Не удалось загрузить библиотеку gcframework.dll";
                    break;
                case -569:
                    Message = "Для пользователя PCX отсутствуют права на запись (чтение) к файлам профиля PCX.";
                    break;
                case -578:
                    Message = "Неверные аргументы ";
                    break;
                case -579:
                    Message = "PCX не инициализирован";
                    break;
                case -584:
                    Message = "Неверный формат данных запроса";
                    break;
                case -585:
                    Message = "Ошибка при инициализации модуля SSL";
                    break;
                case -586:
                    Message = "Не задано ни одно из свойств (CertSubjectName, CertFilePath, KeyFilePath, KeyPassword)";
                    break;
                case -587:
                    Message = "Неверный тип идентификатора карты";
                    break;
                case -517:
                    Message = "Не удается получить закрытый ключ соответствующий сертификату";
                    break;
                case -594:
                    Message = "Не правильная инициализация объекта, не задаются свойства Terminal, Location, PartnerID";
                    break;
                case -595:
                    Message = "Вызвана функция Flush в момент выполнения автоматического сеанса связи";
                    break;
                case -598:
                    Message = "Для пользователя PCX отсутствуют права доступа на запись (чтение) к файлам профиля PCX. ";
                    break;
                case -991:
                    Message = "Другая ошибка. Состояние счета не было изменено, откат не требуется.";
                    break;

                default:
                    Message = "Ошибка PCX";
                    break;

            }
            return Message;
        }



        /// <summary>
        /// Returns the same text as GetErrorMessage for every code.
        /// </summary>
        public String GetErrorInfo( long errCode )
        {
            return this.GetErrorMessage(errCode);
        }

        /// <summary>
        /// These factories let COM clients obtain request, response and item objects; each call
        /// returns a new instance.
        /// </summary>
        public AuthRequest CreateAuthRequest()
        {
            return new AuthRequest();
        }



        public AuthResponse CreateAuthResponse()
        {
            return new AuthResponse();
        }



        public PaymentItem CreatePaymentItem()
        {
            return new PaymentItem();
        }



        public ChequeItem CreateChequeItem()
        {
            return new ChequeItem();
        }


        public Int32 Echo()
        {
            return 0;
        }


        public Int64 Activate( AuthRequest oarq,  AuthResponse oars)
        {
            return 0;
        }


        public Int64 AuthGift( AuthRequest arq,  AuthResponse ars)
        {
            return 0;
        }



        public Int64 LinkCard( LinkRequest lr,  AuthResponse ars)
        {
            return 0;
        }



        public Int64 ReplaceCard( ReplaceRequest rrq,  AuthResponse ars)
        {
            return 0;
        }



        public Int64 EnableBkgndFlush( Int64 enable)
        {
            return 0;
        }



        /// <summary>
        /// Hands queued data to the SylaRia queue's SendQueue; it dereferences lc, so Init must
        /// have run.
        /// </summary>
        public Int64 Flush()
        {
            lc.lctQueue.SendQueue();
            return 0;
        }



        /// <summary>
        /// Returns whatever the SylaRia object reports and needs Init first.
        /// </summary>
        public String GetVersion()
        {
            return lc.GetVersion();
        }



        public Int64 SetCardMapping( String Mask)
        {
            return 0;
        }



        public Int64 ResetCardMapping()
        {
            return 0;
        }



        public Int64 CommitOfflineOperations()
        {

            return 0;
        }



        public Int64 CancelOfflineOperations()
        {

            return 0;
        }



        /// <summary>
        /// The cast to object makes overload resolution pick the object-based FindCardInfoItem
        /// instead of this method, so there is no recursion.
        /// </summary>
        public CardInfoItem FindCardInfoItem( Collection c, String Name, String Type,  String Relation)
        {
            return FindCardInfoItem((object)c, Name, Type, Relation);
        }



        /// <summary>
        /// Returns the first FmtCardInfoItem whose Name equals Name exactly, or null; c.GetCount()
        /// is re-evaluated on each iteration.
        /// </summary>
        public FmtCardInfoItem FindFmtCardInfoItem( Collection c, String Name)
        {
            for (int i = 0; i < c.GetCount(); i++)
            {
                FmtCardInfoItem fmt = (FmtCardInfoItem)c.GetItem(i);
                if (fmt.Name == Name)
                    return fmt;
            }
            return null;
        }



        /// <summary>
        /// Returns the first PaymentItem whose PayMeans equals Mean, or null when there is none.
        /// </summary>
        public PaymentItem FindPaymentItem( Collection c, String Mean)
        {
            for (int i = 0; i < c.GetCount(); i++)
            {
                PaymentItem pi = (PaymentItem)c.GetItem(i);
                if (pi.PayMeans == Mean)
                    return pi;
            }
            return null;
        }



        /// <summary>
        /// A match needs both Type and Critical to agree; the first matching Extension is returned,
        /// or null.
        /// </summary>
        public Extension FindExtension( Collection c, String Type, Int64 Critical)
        {
            for (int i = 0; i < c.GetCount(); i++)
            {
                Extension ext = (Extension)c.GetItem(i);
                if (ext.Type == Type && ext.Critical == Critical)
                    return ext;
            }
            return null;
        }



        /// <summary>
        /// Returns the SHA-1 of str's UTF-8 bytes as 40 lowercase hex characters. BitConverter
        /// yields pairs like "0A-FF", and removing dashes and lowering gives "0aff". A null str
        /// throws ArgumentNullException from GetBytes.
        /// </summary>
        public String SHA1( String str)
        {
            byte[] hash = System.Security.Cryptography.SHA1.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(str));
            return BitConverter.ToString(hash).Replace("-", "").ToLower();
        }



        public Int64 GetInfoDeals( String ClientID, Int64 ClientIDType, InfoDeals id)
        {
            return 0;
        }



        public Int64 AuthDeals( AuthDealsRequest arq,  AuthResponse ars)
        {
            return 0;
        }



        public Int64 DirectPoints( DirectRequest drq,  AuthResponse ars)
        {
            return 0;
        }



        public Int64 IssueDeal( IssueDealRequest idrq,  IssueDealResponse idrs)
        {
            return 0;

        }



        public LinkRequest CreateLinkRequest()
        {
            return new LinkRequest();
        }



        public ReplaceRequest CreateReplaceRequest()
        {
            return new ReplaceRequest();
        }



        public Transaction CreateTransaction()
        {
            return new Transaction();
        }



        public RefundRequest CreateRefundRequest()
        {
            return new RefundRequest();
        }



        public RefundResponse CreateRefundResponse()
        {
            return new RefundResponse();
        }




        public Extension CreateExtension()
        {
            return new Extension();
        }



        public InfoRequest CreateInfoRequest()
        {
            return new InfoRequest();
        }



        public InfoDeals CreateInfoDealsResponse()
        {
            return new InfoDeals();
        }



        public AuthDealsRequest CreateAuthDealsRequest()
        {
            return new AuthDealsRequest();
        }



        public Deal CreateDeal()
        {
            return new Deal();
        }



        public DirectRequest CreateDirectRequest()
        {
            return new DirectRequest();
        }



        public IssueDealRequest CreateIssueDealRequest()
        {
            return new IssueDealRequest();
        }



        public IssueDealResponse CreateIssueDealResponse()
        {
            return new IssueDealResponse();
        }



        /// <summary>
        /// CreateCardInfoItemt returns a CardInfoItem, while CreateCardInfoItem below returns an
        /// FmtCardInfoItem.
        /// </summary>
        public CardInfoItem CreateCardInfoItemt()
        {
            return new CardInfoItem();
        }



        public FmtCardInfoItem CreateCardInfoItem()
        {
            return new FmtCardInfoItem();
        }

    }
    /// <summary>
    /// Output object filled by GetInfo, GetInfo_V1 and AuthPoints with messages, transaction data
    /// and CardInfoItem entries.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), ComVisible(true)]
    public class AuthResponse
    {
        public string TransactionID;
        public string ChequeMessage;
        public string OperatorMessage;
        public Transaction Transaction;
        public string MaxChequePoints;
        public Collection CardInfo;
        public Collection FmtCardInfo;
        public Collection Cheque;
        public Collection Extensions;

        /// <summary>
        /// All collections and Transaction are created here, so those methods can add to them and
        /// set Transaction fields without null checks.
        /// </summary>
        public AuthResponse()
        {
            Transaction = new Transaction();
            CardInfo = new Collection();
            FmtCardInfo = new Collection();
            Cheque = new Collection();
            Extensions = new Collection();
        }

        
        public int GetCardInfoItemCount()
        {
            return CardInfo.GetCount();
        }


        public int GetFmtCardInfoItemCount()
        {
            return FmtCardInfo.GetCount();
        }


        public int GetExtensionCount()
        {
            return Extensions.GetCount();
        }


        public int GetChequeItemCount()
        {
            return Cheque.GetCount();
        }


        /// <summary>
        /// Index-based accessors cast the stored item; an item of another type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public CardInfoItem GetCardInfoItemAt(int nIndex)
        {
            return (CardInfoItem)CardInfo.GetItem(nIndex);
        }


        public FmtCardInfoItem GetFmtCardInfoItemAt(int nIndex)
        {
            return (FmtCardInfoItem)FmtCardInfo.GetItem(nIndex);
        }


        public ChequeItem GetChequeItemAt(int nIndex)
        {
            return (ChequeItem)Cheque.GetItem(nIndex);
        }


        public Extension GetExtensionAt(int nIndex)
        {
            return (Extension)Extensions.GetItem(nIndex);
        }
    }
    /// <summary>
    /// One card information entry; Name, Type and Relation are the keys FindCardInfoItem matches
    /// on. The code here always sets Type "S" and Relation "T" or "N".
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), ComVisible(true)]
    public class CardInfoItem
    {
        public string Name;
        public string Value;
        public string Type;
        public string Relation;
    }
}
