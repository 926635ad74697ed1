using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace SylaRia
{
    /// <summary>
    /// Класс, реализующий запросы к процессингу, очередь операций и лог
    /// </summary>
    internal class SylaRiaThread
    {
        /// <summary>
        /// Параметры работы SylaRia
        /// </summary>
        internal Common cmn;
        /// <summary>
        /// Текущая покупка для последующей оплаты бонусами
        /// </summary>
        internal Sale Sale;
        /// <summary>
        /// Последняя транзакция
        /// </summary>
        internal Transaction Transaction;
        /// <summary>
        /// Файл лога
        /// </summary>
        internal string sLogFile = "sylaria.log";
        /// <summary>
        /// Количество строк заголовка в логе перед параметрами настройки
        /// </summary>
        internal int iAddSpaces = 1;
        /// <summary>
        /// Список товаров для add.items
        /// </summary>
        private Item[] itList = new Item[0];

        /// <summary>
        /// Создание объекта запросов к процессингу
        /// </summary>
        /// <param name="cmn">Параметры работы SylaRia</param>
        internal SylaRiaThread(Common cmn)
        {
            this.cmn = cmn;
            // Transaction starts as an empty transaction with a blank Sale, so the getters have
            // something to read before any request is sent.
            Transaction = NewTransaction(null, new Sale());
            // Проверка сертификата процессинга для https
            ServicePointManager.CertificatePolicy = new TrustAllCertificatePolicy();
        }

        /// <summary>
        /// Файлы операций, сохраненных для отправки на процессинг
        /// </summary>
        internal string[] queue
        {
            get
            {
                string sDir = cmn.sWorkDir + "Queue";
                // A missing queue directory yields an empty list instead of an exception.
                if (!Directory.Exists(sDir))
                    return new string[0];
                string[] sFiles = Directory.GetFiles(sDir, "*.xml");
                // Files are sorted by name. The timestamp prefix written by Save makes this oldest
                // first.
                Array.Sort(sFiles);
                return sFiles;
            }
        }

        /// <summary>
        /// Запрос баланса карты
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <returns>Баланс карты или код ошибки: -1 процессинг недоступен, -2 запрос отклонен, -3 карта не зарегистрирована</returns>
        internal decimal Cheque(string sCardNumber)
        {
            Transaction = NewTransaction("Balance", NewSale(sCardNumber, null, 0, new Item[0]));
            int iReturn = Send(Transaction);
            // Negative error codes are returned as the decimal result, so callers must test for <
            // 0 before treating it as a balance.
            if (iReturn < 0)
                return iReturn;
            return Transaction.Sale.Card.CardBalance;
        }

        /// <summary>
        /// Расчет максимально допустимой суммы оплаты покупки бонусами
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="sChequeNumber">Номер чека (если NULL, то только расчет)</param>
        /// <param name="dChequeSum">Сумма чека</param>
        /// <param name="sDiscountMode">Режим выполнения: "get", "max" или "no"</param>
        /// <returns>Допустимая сумма оплаты бонусами или код ошибки</returns>
        internal decimal Cheque(string sCardNumber, string sChequeNumber, decimal dChequeSum, string sDiscountMode)
        {
            return Calculate(sCardNumber, sChequeNumber, dChequeSum, sDiscountMode, new Item[0]);
        }

        /// <summary>
        /// Расчет максимально допустимой суммы оплаты покупки бонусами по строке товаров из add.items
        /// </summary>
        internal decimal ChequeEx(string sCardNumber, string sChequeNumber, decimal dChequeSum, string sDiscountMode, string sItemsString)
        {
            // The list is reset first so items from an earlier call are not mixed in.
            itList = new Item[0];
            AddItemsString(sItemsString);
            return Calculate(sCardNumber, sChequeNumber, dChequeSum, sDiscountMode, itList);
        }

        /// <summary>
        /// Расчет максимально допустимой суммы оплаты покупки бонусами по списку товаров
        /// </summary>
        internal decimal ChequeItems(string sCardNumber, string sChequeNumber, string sDiscountMode, Item[] itItems)
        {
            // The cheque sum is derived from the items, e.g. 100.50 + 49.50 = 150.00.
            return Calculate(sCardNumber, sChequeNumber, Summ(itItems), sDiscountMode, itItems);
        }

        /// <summary>
        /// Расчет лимита оплаты бонусами с учетом минимальной оплаты покупки и товаров
        /// </summary>
        private decimal Calculate(string sCardNumber, string sChequeNumber, decimal dChequeSum, string sDiscountMode, Item[] itItems)
        {
            Sale sale = NewSale(sCardNumber, sChequeNumber, dChequeSum, itItems);
            // Without a cheque number the mode is forced to "get". So "max" and "no" can only open
            // or register a purchase that has a number.
            if (sChequeNumber == null)
                sDiscountMode = "get";
            // Покупка регистрируется сразу без оплаты бонусами
            if (sDiscountMode == "no")
            {
                Sale = sale;
                return Cheque(0m);
            }
            // A transaction opened with "Open" in mode "max" keeps its TransactionID, which
            // Cheque(decimal) then reuses.
            Transaction = NewTransaction(sDiscountMode == "max" ? "Open" : "Calculate", sale);
            int iReturn = Send(Transaction);
            // Покупка сохраняется для оплаты, в том числе для сохранения в очереди без связи
            if (sChequeNumber != null)
                Sale = iReturn >= -1 ? sale : null;
            if (iReturn < 0)
                return iReturn;
            // Минимальная сумма оплаты покупки деньгами
            decimal dMinPay = dChequeSum * cmn.dMinPercent / 100;
            // Example of the minimum cash payment: dChequeSum 1234.56 and dMinPercent 10 give
            // 123.456. With bRound it becomes 124, otherwise 123.46. The result is then raised to
            // dMinSumm if that is larger, e.g. 200.
            dMinPay = Math.Max(cmn.bRound ? Math.Ceiling(dMinPay) : Math.Round(dMinPay, 2), cmn.dMinSumm);
            // The limit is the smaller of the processing's AvailablePayment and the sum left after
            // the minimum cash payment, and never below 0. Example: AvailablePayment 500, sum
            // 1234.56 and minimum 124 give min(500, 1110.56) = 500.
            sale.dMaxDiscount = Math.Max(Math.Min(sale.AvailablePayment, dChequeSum - dMinPay), 0);
            // Каждый товар оплачивается деньгами не менее его MinPayment
            decimal dItems = 0;
            // The per-item cap applies only when items are given, so an empty list leaves the
            // limit unchanged. Example: Summ 100 with MinPayment 30 plus Summ 50 with MinPayment
            // 60 allows 70 + 0 = 70.
            foreach (Item it in itItems)
                dItems += Math.Max(it.Summ - it.MinPayment, 0);
            if (itItems.Length > 0)
                sale.dMaxDiscount = Math.Min(sale.dMaxDiscount, dItems);
            // The limit is also stored in sale.dMaxDiscount, which Cheque(decimal) uses to clamp
            // the offered amount.
            return sale.dMaxDiscount;
        }

        /// <summary>
        /// Оплата бонусами текущей покупки
        /// </summary>
        /// <param name="dDiscount">Предложенная сумма оплаты бонусами</param>
        /// <returns>Принятая сумма оплаты бонусами или код ошибки</returns>
        internal decimal Cheque(decimal dDiscount)
        {
            // There is nothing to pay without an earlier Calculate, or after Cancel or a previous
            // payment. The message goes on the previous Transaction.
            if (Sale == null)
            {
                Transaction.Message = "Нет покупки для оплаты бонусами";
                return -2;
            }
            Transaction tr = NewTransaction("Sale", Sale);
            // Транзакция, открытая в режиме "max", завершается оплатой
            if (Transaction.Sale == Sale)
                tr.TransactionID = Transaction.TransactionID;
            Transaction = tr;
            // The pending sale and item list are cleared before sending, so a purchase is paid at
            // most once. A second call returns -2 even if this send fails.
            Sale = null;
            itList = new Item[0];
            // The offered amount is clamped to the range 0..dMaxDiscount. For example, an offer of
            // 700 with a limit of 500 pays 500, and a negative offer pays 0.
            Pay(tr.Sale, Math.Max(Math.Min(dDiscount, tr.Sale.dMaxDiscount), 0));
            int iReturn = Send(tr);
            if (iReturn == -1)
            {
                // When offline, the bonus payment is removed before saving, so the queued sale
                // goes out without it. The bonus shown is a local estimate: SummDiscounted 1000
                // with dOffPercent 5 gives 50.00. Returning 0 lets the register continue.
                Pay(tr.Sale, 0);
                Save(tr);
                tr.ChargedBonus = Math.Round(tr.Sale.SummDiscounted * cmn.dOffPercent / 100, 2);
                tr.Message = "Нет связи с процессингом, покупка сохранена. Будет начислено баллов: " + tr.ChargedBonus;
                return 0;
            }
            if (iReturn < 0)
                return iReturn;
            // This is the amount the processing reports as written off, which can differ from the
            // amount offered.
            return tr.WriteoffBonus;
        }

        /// <summary>
        /// Распределение оплаты бонусами по товарам покупки
        /// </summary>
        private void Pay(Sale sale, decimal dPay)
        {
            // The payment is spread over items in list order; each item takes at most Summ -
            // MinPayment until the amount runs out. Example: dPay 120 over items with Summ 100 and
            // 50 (MinPayment 0) gives 100 and 20. With no items, only the sale totals change.
            sale.PaidByBonus = dPay;
            sale.Discount = dPay;
            sale.SummDiscounted = sale.Summ - dPay;
            foreach (Item it in sale.Items)
            {
                it.Discount = Math.Min(dPay, Math.Max(it.Summ - it.MinPayment, 0));
                it.SummDiscounted = it.Summ - it.Discount;
                dPay -= it.Discount;
            }
        }

        /// <summary>
        /// Отмена текущей покупки
        /// </summary>
        internal void Cancel()
        {
            // This is local only; nothing is sent to the processing.
            Sale = null;
            itList = new Item[0];
        }

        /// <summary>
        /// Отмена транзакции в процессинге
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="sTransaction">Идентификатор транзакции</param>
        /// <returns>0 или код ошибки</returns>
        internal int Cancel(string sCardNumber, string sTransaction)
        {
            Transaction = NewTransaction("Cancel", NewSale(sCardNumber, null, 0, new Item[0]));
            Transaction.TransactionReferenceID = sTransaction;
            return Send(Transaction);
        }

        /// <summary>
        /// Возврат на сумму
        /// </summary>
        /// <returns>Возвращенные на карту бонусы или код ошибки</returns>
        internal decimal GoodsReturn(string sCardNumber, string sReturnNumber, decimal dReturnSum, string sPurchaseNumber, DateTime dtPurchaseDate)
        {
            return Return(NewSale(sCardNumber, sReturnNumber, dReturnSum, new Item[0]), sPurchaseNumber, dtPurchaseDate);
        }

        /// <summary>
        /// Возврат товаров
        /// </summary>
        /// <returns>Возвращенные на карту бонусы или код ошибки</returns>
        internal decimal GoodsReturnItems(string sCardNumber, string sReturnNumber, string sPurchaseNumber, DateTime dtPurchaseDate, Item[] itItems)
        {
            return Return(NewSale(sCardNumber, sReturnNumber, Summ(itItems), itItems), sPurchaseNumber, dtPurchaseDate);
        }

        /// <summary>
        /// Отправка возврата по покупке sPurchaseNumber
        /// </summary>
        private decimal Return(Sale sale, string sPurchaseNumber, DateTime dtPurchaseDate)
        {
            // The referenced purchase is assumed to be from the same POS as the return.
            sale.ChequeReference.Pos = sale.Pos;
            sale.ChequeReference.Number = sPurchaseNumber;
            sale.ChequeReference.DateTime = dtPurchaseDate;
            Transaction = NewTransaction("Return", sale);
            int iReturn = Send(Transaction);
            if (iReturn == -1)
            {
                // Offline, the return is queued and 0 is returned. Unlike a sale, no bonus
                // estimate is made.
                Save(Transaction);
                Transaction.Message = "Нет связи с процессингом, возврат сохранен";
                return 0;
            }
            if (iReturn < 0)
                return iReturn;
            return Transaction.WriteoffBonus;
        }

        /// <summary>
        /// Добавление товара в список товаров
        /// </summary>
        /// <param name="sArticle">Артикул</param>
        /// <param name="iPrice">Цена в копейках</param>
        /// <param name="iQuantity">Количество в тысячных</param>
        /// <returns>Количество товаров в списке</returns>
        internal int AddItem(string sArticle, decimal iPrice, decimal iQuantity)
        {
            Item it = new Item();
            // Position numbers are 1-based and follow the order in which items are added.
            it.PositionNumber = itList.Length + 1;
            it.Article = sArticle;
            // The price arrives in kopecks and the quantity in thousandths. Example: 12990 and
            // 1500 give 129.90 × 1.5 = 194.85.
            it.Price = iPrice / 100;
            it.Quantity = iQuantity / 1000;
            it.Summ = Math.Round(it.Price * it.Quantity, 2);
            it.SummDiscounted = it.Summ;
            Item[] its = new Item[itList.Length + 1];
            itList.CopyTo(its, 0);
            its[its.Length - 1] = it;
            itList = its;
            return itList.Length;
        }

        /// <summary>
        /// Добавление товаров из строки add.items вида "артикул;цена в копейках;количество в тысячных|..."
        /// </summary>
        /// <returns>Количество товаров в списке</returns>
        internal int AddItemsString(string sItemsString)
        {
            // Empty entries are skipped, so the trailing "|" written by GetItems reads back. Each
            // entry needs at least three ";" fields, and unparsable numbers become 0.
            foreach (string sItem in sItemsString.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] s = sItem.Split(';');
                AddItem(s[0], Str2Decimal(s[1]), Str2Decimal(s[2]));
            }
            return itList.Length;
        }

        /// <summary>
        /// Строка товаров для записи в add.items
        /// </summary>
        internal string GetItems()
        {
            string sItems = "";
            foreach (Item it in itList)
                sItems += it.Article + ";" + XmlConvert.ToString(it.Price * 100) + ";" + XmlConvert.ToString(it.Quantity * 1000) + "|";
            return sItems;
        }

        /// <summary>
        /// Сообщение процессинга по последней операции
        /// </summary>
        internal string GetMessage()
        {
            return Transaction.Message ?? "";
        }

        /// <summary>
        /// Бонусы, начисленные по последней операции
        /// </summary>
        internal decimal GetPoints()
        {
            return Transaction.ChargedBonus;
        }

        /// <summary>
        /// Начисленные бонусы, списанные с карты по последнему возврату
        /// </summary>
        internal decimal GetPointsRet()
        {
            // This is non-zero only when the last operation was a return.
            return Transaction.OperationType == "Return" ? Transaction.ChargedBonus : 0;
        }

        /// <summary>
        /// Идентификатор последней транзакции
        /// </summary>
        internal string GetTransactionID()
        {
            return Transaction.TransactionID;
        }

        /// <summary>
        /// Последняя транзакция
        /// </summary>
        internal Transaction GetTransaction()
        {
            return Transaction;
        }

        /// <summary>
        /// Текст для печати в чеке по последней операции
        /// </summary>
        internal string GetPrint()
        {
            Sale sale = Transaction.Sale;
            // Appending "" turns a null name or address into an empty string, since SlipLine reads
            // sLeft.Length.
            string sPrint = SlipLine(cmn.sPOSName + "", "") + SlipLine(cmn.sPOSAddress + "", "") +
                SlipLine("Карта:", sale.Card.CardNumber) +
                SlipLine("Чек:", sale.Number) +
                SlipLine("Сумма:", sale.Summ.ToString("0.00")) +
                SlipLine("Оплачено бонусами:", Transaction.WriteoffBonus.ToString("0.00")) +
                SlipLine("Начислено баллов:", Transaction.ChargedBonus.ToString("0.00")) +
                SlipLine("Баланс:", sale.Card.CardBalance.ToString("0.00"));
            if (cmn.bPrintMessage)
                sPrint += SlipLine(GetMessage(), "");
            return sPrint;
        }

        /// <summary>
        /// Текст для печати товаров с оплатой бонусами
        /// </summary>
        internal string GetPrintItems()
        {
            string sPrint = "";
            foreach (Item it in Transaction.Sale.Items)
                sPrint += SlipLine(it.PositionNumber + ". " + it.Article, it.Discount.ToString("0.00"));
            return sPrint;
        }

        /// <summary>
        /// Строка чека по ширине чека: текст слева, значение справа
        /// </summary>
        private string SlipLine(string sLeft, string sRight)
        {
            // Slip width is scaled at 32 characters per 58 units, e.g. 80 gives 2560 / 58 = 44
            // characters.
            int iWidth = cmn.iSlipWidth * 32 / 58;
            sRight = sRight + "";
            // The strict "<" leaves at least one space between the two parts. Longer text is
            // joined with a space and cut into lines of iWidth characters.
            string sText = sLeft.Length + sRight.Length < iWidth ? sLeft + sRight.PadLeft(iWidth - sLeft.Length) : sLeft + " " + sRight;
            string sLines = "";
            // When iWidth is 0 or less the loop does not run and the text stays on one line.
            for (; sText.Length > iWidth && iWidth > 0; sText = sText.Substring(iWidth))
                sLines += sText.Substring(0, iWidth) + NextLine();
            return sLines + sText + NextLine();
        }

        /// <summary>
        /// Отправка сохраненных операций на процессинг
        /// </summary>
        internal void SendQueue()
        {
            foreach (string sFile in queue)
            {
                try
                {
                    // This fresh transaction only receives the response. The saved XML is resent
                    // as it is, with its original RequestID and DateTime.
                    Transaction tr = NewTransaction(null, new Sale());
                    int iReturn = Post(File.ReadAllText(sFile), tr);
                    // -1 stops the whole pass, so the remaining files keep their order and wait
                    // for the next call. Any other code, rejections included, deletes the file
                    // after logging it.
                    if (iReturn == -1)
                        return;
                    File.Delete(sFile);
                    WriteLog(Now() + " Отправлена операция " + Path.GetFileName(sFile) + ", код " + iReturn + " " + tr.Message);
                }
                catch (Exception ex)
                {
                    // The file stays in the queue and the loop goes on to the next one.
                    WriteLog(Now() + " Ошибка отправки " + sFile + ": " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Сохранение операции в очереди для отправки на процессинг
        /// </summary>
        private void Save(Transaction tr)
        {
            string sDir = cmn.sWorkDir + "Queue";
            Directory.CreateDirectory(sDir);
            // The name starts with a timestamp down to milliseconds, so name order in queue is
            // chronological. The RequestID keeps names unique.
            string sFile = Path.Combine(sDir, tr.DateTime.ToString("yyyyMMddHHmmssfff") + "_" + tr.RequestID);
            // Writing to .tmp and then renaming to .xml means queue, which lists only *.xml, never
            // sees a half-written file.
            File.WriteAllText(sFile + ".tmp", ToXml(tr));
            File.Move(sFile + ".tmp", sFile + ".xml");
            WriteLog(Now() + " Операция сохранена в очереди: " + tr.RequestID);
        }

        /// <summary>
        /// Отправка транзакции на процессинг
        /// </summary>
        private int Send(Transaction tr)
        {
            return Post(ToXml(tr), tr);
        }

        /// <summary>
        /// Отправка запроса на процессинг и заполнение транзакции по ответу
        /// </summary>
        /// <param name="sXml">Запрос</param>
        /// <param name="tr">Транзакция для ответа</param>
        /// <returns>0 - выполнено, -1 - процессинг недоступен, -2 - запрос отклонен, -3 - карта не зарегистрирована</returns>
        private int Post(string sXml, Transaction tr)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(cmn.sURL);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers.Add("SOAPAction", "\"Process\"");
            request.Credentials = new NetworkCredential(cmn.sUser, cmn.sPassword, cmn.sDomain);
            // iTimeout is in seconds; the request timeouts are in milliseconds.
            request.Timeout = cmn.iTimeout * 1000;
            request.ReadWriteTimeout = cmn.iTimeout * 1000;
            if (cmn.bUseProxy)
            {
                WebProxy proxy = new WebProxy(cmn.sHttpProxy, cmn.iHttpPort);
                proxy.Credentials =
                    new NetworkCredential(cmn.sProxyUser, cmn.sProxyPassword, cmn.sProxyDomain);
                request.Proxy = proxy;
            }
            XPathNavigator nav;
            try
            {
                byte[] arr = Encoding.UTF8.GetBytes(sXml);
                Stream st = request.GetRequestStream();
                try
                {
                    st.Write(arr, 0, arr.Length);
                }
                finally
                {
                    st.Close();
                }
                WebResponse response = request.GetResponse();
                try
                {
                    nav = new XPathDocument(response.GetResponseStream()).CreateNavigator();
                }
                finally
                {
                    response.Close();
                }
            }
            catch (Exception ex) when (ex is WebException || ex is IOException || ex is XmlException)
            {
                // ProtocolError means the server answered with an HTTP error status, giving -2.
                // Any other network, IO or XML failure gives -1, which callers treat as offline
                // and queue. Other exception types are not caught here.
                bool bAnswered = ex is WebException && ((WebException)ex).Status == WebExceptionStatus.ProtocolError;
                tr.Message = (bAnswered ? "Процессинг отклонил запрос: " : "Процессинг недоступен: ") + ex.Message;
                WriteLog(Now() + " " + tr.Message);
                return bAnswered ? -2 : -1;
            }
            // Missing elements read as "" and numeric fields as 0 through Str2Int and Str2Decimal.
            tr.TransactionID = Value(nav, "TransactionID");
            string sProcessed = Value(nav, "Processed");
            if (sProcessed != "")
                tr.Processed = XmlConvert.ToDateTime(sProcessed, XmlDateTimeSerializationMode.Unspecified);
            tr.ReturnCode = Str2Int(Value(nav, "ReturnCode"));
            tr.Message = Value(nav, "Message");
            tr.ChargedBonus = Str2Decimal(Value(nav, "ChargedBonus"));
            tr.ActiveChargedBonus = Str2Decimal(Value(nav, "ActiveChargedBonus"));
            tr.WriteoffBonus = Str2Decimal(Value(nav, "WriteoffBonus"));
            // These values are written into tr.Sale, the same object the caller holds. That is how
            // Calculate reads sale.AvailablePayment after Send.
            tr.Sale.Card.CardBalance = Str2Decimal(Value(nav, "Sale/Card/CardBalance"));
            tr.Sale.Card.CardActiveBalance = Str2Decimal(Value(nav, "Sale/Card/CardActiveBalance"));
            tr.Sale.AvailablePayment = Str2Decimal(Value(nav, "Sale/AvailablePayment"));
            WriteLog(Now() + " " + tr.OperationType + " " + tr.TransactionID + ": " + tr.ReturnCode + " " + tr.Message);
            // ReturnCode 0 gives 0, 1 gives -3 (card not registered), and any other value gives
            // -2.
            if (tr.ReturnCode == 0)
                return 0;
            return tr.ReturnCode == 1 ? -3 : -2;
        }

        /// <summary>
        /// Значение элемента транзакции из ответа процессинга
        /// </summary>
        private string Value(XPathNavigator nav, string sPath)
        {
            // "//" finds the element anywhere in the envelope and the first match wins. Element
            // names are matched without a namespace.
            XPathNavigator node = nav.SelectSingleNode("//Transaction/" + sPath);
            return node == null ? "" : node.Value;
        }

        /// <summary>
        /// Запрос к процессингу из транзакции и ее покупки
        /// </summary>
        private string ToXml(Transaction tr)
        {
            const string sSoap = "http://schemas.xmlsoap.org/soap/envelope/";
            StringBuilder sb = new StringBuilder();
            XmlWriter xw = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true });
            xw.WriteStartElement("soap", "Envelope", sSoap);
            xw.WriteStartElement("soap", "Body", sSoap);
            xw.WriteStartElement("Transaction");
            xw.WriteElementString("RequestID", tr.RequestID);
            // Dates are written with Unspecified mode, so no time zone offset is sent.
            xw.WriteElementString("DateTime", XmlConvert.ToString(tr.DateTime, XmlDateTimeSerializationMode.Unspecified));
            xw.WriteElementString("OperationType", tr.OperationType);
            xw.WriteElementString("TransactionID", tr.TransactionID);
            xw.WriteElementString("TransactionReferenceID", tr.TransactionReferenceID);
            xw.WriteStartElement("Sale");
            WritePos(xw, tr.Sale.Pos);
            xw.WriteStartElement("Card");
            xw.WriteElementString("CardNumber", tr.Sale.Card.CardNumber);
            xw.WriteEndElement();
            xw.WriteElementString("Number", tr.Sale.Number);
            xw.WriteElementString("Summ", XmlConvert.ToString(tr.Sale.Summ));
            xw.WriteElementString("PaidByBonus", XmlConvert.ToString(tr.Sale.PaidByBonus));
            xw.WriteStartElement("Items");
            foreach (Item it in tr.Sale.Items)
            {
                xw.WriteStartElement("Item");
                xw.WriteElementString("PositionNumber", XmlConvert.ToString(it.PositionNumber));
                xw.WriteElementString("Article", it.Article);
                xw.WriteElementString("Price", XmlConvert.ToString(it.Price));
                xw.WriteElementString("Quantity", XmlConvert.ToString(it.Quantity));
                xw.WriteElementString("Summ", XmlConvert.ToString(it.Summ));
                xw.WriteElementString("Discount", XmlConvert.ToString(it.Discount));
                xw.WriteEndElement();
            }
            xw.WriteEndElement();
            // ChequeReference is written for every operation, not only returns.
            xw.WriteStartElement("ChequeReference");
            WritePos(xw, tr.Sale.ChequeReference.Pos);
            xw.WriteElementString("Number", tr.Sale.ChequeReference.Number);
            xw.WriteElementString("DateTime", XmlConvert.ToString(tr.Sale.ChequeReference.DateTime, XmlDateTimeSerializationMode.Unspecified));
            xw.WriteEndElement();
            xw.WriteEndElement();
            xw.WriteEndElement();
            xw.WriteEndElement();
            xw.WriteEndElement();
            xw.Close();
            return sb.ToString();
        }

        /// <summary>
        /// Запись реквизитов POS в запрос
        /// </summary>
        private void WritePos(XmlWriter xw, Pos pos)
        {
            xw.WriteStartElement("Pos");
            xw.WriteElementString("Organization", pos.Organization);
            xw.WriteElementString("BusinessUnit", pos.BusinessUnit);
            xw.WriteElementString("POS", pos.POS);
            xw.WriteElementString("OrgName", pos.orgName);
            xw.WriteEndElement();
        }

        /// <summary>
        /// Новая покупка с реквизитами POS из настроек
        /// </summary>
        private Sale NewSale(string sCardNumber, string sNumber, decimal dSumm, Item[] itItems)
        {
            Sale sale = new Sale();
            sale.Pos.Organization = cmn.sOrganization;
            sale.Pos.BusinessUnit = cmn.sBusinessUnit;
            sale.Pos.POS = cmn.sPOS;
            sale.Pos.orgName = cmn.sOrgName;
            sale.Card.CardNumber = sCardNumber;
            sale.Number = sNumber;
            sale.Summ = dSumm;
            sale.Items = itItems;
            Pay(sale, 0);
            return sale;
        }

        /// <summary>
        /// Новая транзакция со своим идентификатором запроса
        /// </summary>
        private Transaction NewTransaction(string sOperationType, Sale sale)
        {
            Transaction tr = new Transaction();
            tr.Sale = sale;
            tr.RequestID = Guid.NewGuid().ToString();
            tr.DateTime = DateTime.Now;
            tr.OperationType = sOperationType;
            return tr;
        }

        /// <summary>
        /// Сумма товаров
        /// </summary>
        private decimal Summ(Item[] itItems)
        {
            decimal dSumm = 0;
            foreach (Item it in itItems)
                dSumm += it.Summ;
            return dSumm;
        }

        /// <summary>
        /// Преобразование строки в int (0, если строка не число)
        /// </summary>
        internal int Str2Int(string sValue)
        {
            int iValue;
            // Parsing uses the current culture; on failure the result is 0.
            int.TryParse(sValue, out iValue);
            return iValue;
        }

        /// <summary>
        /// Преобразование строки в decimal с разделителем "." или "," (0, если строка не число)
        /// </summary>
        internal decimal Str2Decimal(string sValue)
        {
            decimal dValue;
            // Commas become dots, so "1,5" parses as 1.5. Text with both separators, or null,
            // gives 0.
            decimal.TryParse((sValue + "").Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out dValue);
            return dValue;
        }

        /// <summary>
        /// Преобразование строки "Да"/"Нет" в bool
        /// </summary>
        internal bool Str2Bool(string sValue)
        {
            // Only "да", in any case and with surrounding spaces, gives true.
            return (sValue + "").Trim().ToLower() == "да";
        }

        /// <summary>
        /// Преобразование bool в строку "Да"/"Нет"
        /// </summary>
        internal string Bool2Str(bool bValue)
        {
            return bValue ? "Да" : "Нет";
        }

        /// <summary>
        /// Преобразование строки вида "дд.ММ.гггг" или "дд.ММ.гггг ЧЧ:мм:сс" в дату
        /// </summary>
        internal DateTime Str2DateTime(string sDate)
        {
            DateTime dt;
            // On failure dt holds DateTime.MinValue.
            DateTime.TryParseExact(sDate, new string[] { "dd.MM.yyyy", "dd.MM.yyyy HH:mm:ss" },
                CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);
            return dt;
        }

        /// <summary>
        /// Преобразование даты в строку вида "дд.ММ.гггг"
        /// </summary>
        internal string Date2Str(DateTime dt)
        {
            return dt.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Текущие дата и время для лога
        /// </summary>
        internal string Now()
        {
            return DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Перевод строки
        /// </summary>
        internal string NextLine()
        {
            return "\r\n";
        }

        /// <summary>
        /// Отделение параметров настройки от записей лога
        /// </summary>
        internal string NextNote()
        {
            return NextLine();
        }

        /// <summary>
        /// Запись строки в лог
        /// </summary>
        internal void WriteLog(string sMessage)
        {
            // The log file is opened and closed for every line. A relative sLogFile resolves
            // against the current directory.
            TextWriter tw = new StreamWriter(sLogFile, true);
            tw.WriteLine(sMessage);
            tw.Close();
        }

        /// <summary>
        /// Завершение работы: запись в лог
        /// </summary>
        internal void Close()
        {
            WriteLog(Now() + " Окончание работы SylaRia");
        }
    }
}
