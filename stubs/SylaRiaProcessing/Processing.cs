// Заглушка: заменяет сервис процессинга лояльности банка (SOAP-сервис по адресу "URL процессинга").
// Хранит счета карт из текстового файла и обслуживает запросы SylaRia на loopback-адресе.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace SylaRiaProcessing
{
    /// <summary>
    /// Заглушка процессинга лояльности банка
    /// </summary>
    public class Processing
    {
        /// <summary>
        /// Покупка, зарегистрированная на процессинге
        /// </summary>
        private class Purchase
        {
            internal string ID;
            internal string sCard;
            internal string sNumber;
            internal string sPOS;
            internal decimal dSumm;
            internal decimal dPaid;
            internal decimal dPoints;
            internal decimal dPaidBack;
            internal decimal dPointsBack;
            internal bool bDone;
            internal bool bCancelled;
            /// <summary>
            /// Артикул: сумма товара и оплата бонусами
            /// </summary>
            internal Dictionary<string, decimal[]> items = new Dictionary<string, decimal[]>();
        }

        private const string sSoap = "http://schemas.xmlsoap.org/soap/envelope/";
        private HttpListener listener = new HttpListener();
        private string sPath;
        private decimal dPercent;
        private Dictionary<string, decimal> cards = new Dictionary<string, decimal>();
        private List<Purchase> purchases = new List<Purchase>();
        private Dictionary<string, string> answers = new Dictionary<string, string>();

        /// <summary>
        /// Заглушка со счетами карт из файла: строки "номер баланс" и "percent процент начисления"
        /// </summary>
        public Processing(string sCardsFile, int iPort, string sPath)
        {
            foreach (string sLine in File.ReadAllLines(sCardsFile))
            {
                string[] s = sLine.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (s.Length < 2 || s[0].StartsWith("#"))
                    continue;
                decimal dValue = decimal.Parse(s[1], CultureInfo.InvariantCulture);
                if (s[0] == "percent")
                    dPercent = dValue;
                else
                    cards[s[0]] = dValue;
            }
            this.sPath = sPath;
            listener.Prefixes.Add("http://127.0.0.1:" + iPort + "/");
        }

        public void Start()
        {
            listener.Start();
            Thread trd = new Thread(Listen);
            trd.IsBackground = true;
            trd.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = listener.GetContext();
                }
                catch
                {
                    return;
                }
                if (ctx.Request.Url.AbsolutePath != sPath)
                {
                    ctx.Response.StatusCode = 404;
                    ctx.Response.Close();
                    continue;
                }
                XmlDocument doc = new XmlDocument();
                doc.Load(ctx.Request.InputStream);
                byte[] arr = Encoding.UTF8.GetBytes(Process(doc.SelectSingleNode("//Transaction")));
                ctx.Response.ContentType = "text/xml; charset=utf-8";
                ctx.Response.OutputStream.Write(arr, 0, arr.Length);
                ctx.Response.Close();
            }
        }

        private string Text(XmlNode node, string sPath)
        {
            XmlNode n = node.SelectSingleNode(sPath);
            return n == null ? "" : n.InnerText;
        }

        private decimal Dec(XmlNode node, string sPath)
        {
            string s = Text(node, sPath);
            return s == "" ? 0 : XmlConvert.ToDecimal(s);
        }

        /// <summary>
        /// Выполнение операции; повторный запрос с тем же RequestID получает прежний ответ
        /// </summary>
        private string Process(XmlNode tr)
        {
            string sRequestID = Text(tr, "RequestID");
            if (answers.ContainsKey(sRequestID))
                return answers[sRequestID];
            string sType = Text(tr, "OperationType");
            string sCard = Text(tr, "Sale/Card/CardNumber");
            string sID = Text(tr, "TransactionID");
            decimal dSumm = Dec(tr, "Sale/Summ");
            int iCode = 0;
            string sMessage = "";
            decimal dCharged = 0;
            decimal dWriteoff = 0;
            if (!cards.ContainsKey(sCard))
            {
                iCode = 1;
                sMessage = "Карта не зарегистрирована";
            }
            else if (sType == "Open")
                sID = NewPurchase(tr, sCard).ID;
            else if (sType == "Sale")
            {
                decimal dPaid = Dec(tr, "Sale/PaidByBonus");
                if (dPaid > cards[sCard])
                {
                    iCode = 2;
                    sMessage = "Недостаточно баллов на карте";
                }
                else
                {
                    Purchase p = purchases.Find(x => x.ID == sID && !x.bDone && !x.bCancelled) ?? NewPurchase(tr, sCard);
                    p.dSumm = dSumm;
                    p.dPaid = dPaid;
                    p.dPoints = Math.Round((dSumm - dPaid) * dPercent / 100, 2);
                    foreach (XmlNode it in tr.SelectNodes("Sale/Items/Item"))
                    {
                        decimal[] d;
                        if (!p.items.TryGetValue(Text(it, "Article"), out d))
                            p.items[Text(it, "Article")] = d = new decimal[2];
                        d[0] += Dec(it, "Summ");
                        d[1] += Dec(it, "Discount");
                    }
                    p.bDone = true;
                    cards[sCard] += p.dPoints - dPaid;
                    sID = p.ID;
                    dCharged = p.dPoints;
                    dWriteoff = dPaid;
                    sMessage = "Начислено баллов: " + dCharged + ", списано баллов: " + dWriteoff;
                }
            }
            else if (sType == "Cancel")
            {
                Purchase p = purchases.Find(x => x.ID == Text(tr, "TransactionReferenceID") && x.sCard == sCard && !x.bCancelled);
                if (p == null)
                {
                    iCode = 2;
                    sMessage = "Транзакция не найдена";
                }
                else
                {
                    cards[sCard] += p.dPaid - p.dPaidBack - (p.dPoints - p.dPointsBack);
                    p.bCancelled = true;
                    sID = p.ID;
                    sMessage = "Транзакция отменена";
                }
            }
            else if (sType == "Return")
            {
                string sRef = Text(tr, "Sale/ChequeReference/Number");
                string sRefPOS = Text(tr, "Sale/ChequeReference/Pos/POS");
                Purchase p = purchases.Find(x => x.bDone && !x.bCancelled && x.sCard == sCard &&
                    (x.ID == sRef || (x.sNumber == sRef && x.sPOS == sRefPOS)));
                if (p == null)
                {
                    iCode = 2;
                    sMessage = "Покупка не найдена";
                }
                else
                {
                    // Доля оплаты бонусами, приходящаяся на возвращенную сумму или товары
                    decimal dBack = p.dPaid * dSumm / p.dSumm;
                    XmlNodeList items = tr.SelectNodes("Sale/Items/Item");
                    if (items.Count > 0)
                        dBack = 0;
                    foreach (XmlNode it in items)
                    {
                        decimal[] d;
                        if (p.items.TryGetValue(Text(it, "Article"), out d))
                            dBack += d[1] * Dec(it, "Summ") / d[0];
                    }
                    dWriteoff = Math.Min(Math.Round(dBack, 2), p.dPaid - p.dPaidBack);
                    dCharged = Math.Min(Math.Round(p.dPoints * dSumm / p.dSumm, 2), p.dPoints - p.dPointsBack);
                    p.dPaidBack += dWriteoff;
                    p.dPointsBack += dCharged;
                    cards[sCard] += dWriteoff - dCharged;
                    sID = NewPurchase(tr, sCard).ID;
                    sMessage = "Возвращено баллов: " + dWriteoff + ", списано начисленных баллов: " + dCharged;
                }
            }
            decimal dBalance = iCode == 1 ? 0 : cards[sCard];
            StringBuilder sb = new StringBuilder();
            XmlWriter xw = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true });
            xw.WriteStartElement("soap", "Envelope", sSoap);
            xw.WriteStartElement("soap", "Body", sSoap);
            xw.WriteStartElement("Transaction");
            xw.WriteElementString("RequestID", sRequestID);
            xw.WriteElementString("TransactionID", sID);
            // Время обработки есть только в ответе на выполненную операцию
            if (iCode == 0)
                xw.WriteElementString("Processed", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.Unspecified));
            xw.WriteElementString("ReturnCode", XmlConvert.ToString(iCode));
            xw.WriteElementString("Message", sMessage);
            xw.WriteElementString("ChargedBonus", XmlConvert.ToString(dCharged));
            xw.WriteElementString("ActiveChargedBonus", XmlConvert.ToString(dCharged));
            xw.WriteElementString("WriteoffBonus", XmlConvert.ToString(dWriteoff));
            xw.WriteStartElement("Sale");
            xw.WriteElementString("AvailablePayment", XmlConvert.ToString(dBalance));
            xw.WriteStartElement("Card");
            xw.WriteElementString("CardBalance", XmlConvert.ToString(dBalance));
            xw.WriteElementString("CardActiveBalance", XmlConvert.ToString(dBalance));
            xw.Close();
            answers[sRequestID] = sb.ToString();
            return answers[sRequestID];
        }

        /// <summary>
        /// Регистрация новой транзакции
        /// </summary>
        private Purchase NewPurchase(XmlNode tr, string sCard)
        {
            Purchase p = new Purchase();
            p.ID = (purchases.Count + 1).ToString("D8");
            p.sCard = sCard;
            p.sNumber = Text(tr, "Sale/Number");
            p.sPOS = Text(tr, "Sale/Pos/POS");
            purchases.Add(p);
            return p;
        }

        /// <summary>
        /// Запуск: SylaRiaProcessing.exe файл_карт порт [путь URL]
        /// </summary>
        static void Main(string[] args)
        {
            string sUrlPath = args.Length > 2 ? args[2] : "/Loyalty/POSProcessing/POSProcessing.asmx";
            new Processing(args[0], int.Parse(args[1]), sUrlPath).Start();
            Console.WriteLine("Заглушка процессинга: http://127.0.0.1:" + args[1] + sUrlPath);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
