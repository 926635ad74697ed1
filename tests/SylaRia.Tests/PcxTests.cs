/*
 * Drives the winpcx interface from daltenia against an ini at c:\temp\sylaria.ini that TestPlace
 * sets up, checking card info, point write-offs, reversals and refunds. Amounts pass as strings in
 * hundredths, while the AB card info item gives rubles as a decimal. The helpers build a
 * 1000-ruble purchase whose payment items split the total between points (N) and cash (C). Each
 * test starts from a balance of 1500 and reads results back from AuthResponse or RefundResponse.
 * Refused operations are checked by their codes, such as -151, -212 and -214.
 */
using daltenia;
using Xunit;

namespace SylaRiaTests
{
    public class PcxTests
    {
        private const string PcxIni = "c:\\temp\\sylaria.ini";

        private static winpcx StartPcx()
        {
            winpcx pcx = new winpcx();
            // A nonzero code from Init fails the test here rather than in a later call.
            Assert.Equal(0, pcx.Init());
            return pcx;
        }

        private static decimal ActiveBalance(winpcx pcx)
        {
            // Reads the balance in rubles from the AB item of a fresh GetInfo, so each check sees
            // the current value on the processing.
            AuthResponse ars = pcx.CreateAuthResponse();
            Assert.Equal(0, pcx.GetInfo(TestPlace.Card, 0, ars));
            return decimal.Parse(pcx.FindCardInfoItem(ars.CardInfo, "AB", "S", "T").Value);
        }

        /// <summary>
        /// Builds a purchase of 100000 hundredths, with writeOff in points and the rest in cash so
        /// the two payments sum to the total; for 50000 that is 50000 in points and 50000 in cash.
        /// </summary>
        private static AuthRequest Purchase(winpcx pcx, int writeOff, bool withItems)
        {
            AuthRequest arq = pcx.CreateAuthRequest();
            arq.ClientID = TestPlace.Card;
            arq.Amount = "100000";
            PaymentItem bonus = pcx.CreatePaymentItem();
            bonus.PayMeans = "N";
            bonus.Amount = writeOff.ToString();
            arq.AddPaymentItem(bonus);
            PaymentItem cash = pcx.CreatePaymentItem();
            cash.PayMeans = "C";
            cash.Amount = (100000 - writeOff).ToString();
            arq.AddPaymentItem(cash);
            // withItems adds one product A of quantity 2 that covers the whole amount.
            if (withItems)
            {
                ChequeItem item = pcx.CreateChequeItem();
                item.Product = "A";
                item.Quantity = 2;
                item.Amount = "100000";
                arq.AddChequeItem(item);
            }
            Extension ext = pcx.CreateExtension();
            ext.Type = "PURCHASE_EXT_PARAMS";
            ext.AddParam("RECEIPT", "R-100");
            arq.AddExtension(ext);
            return arq;
        }

        [Fact]
        public void GetInfoGivesTheCardInfo()
        {
            using (new TestPlace("", PcxIni))
            {
                winpcx pcx = StartPcx();
                AuthResponse ars = pcx.CreateAuthResponse();
                Assert.Equal(0, pcx.GetInfo(TestPlace.Card, 0, ars));
                Assert.Equal(1500m, decimal.Parse(pcx.FindCardInfoItem(ars.CardInfo, "AB", "S", "T").Value));
                Assert.Equal("150000", pcx.FindCardInfoItem(ars.CardInfo, "BNS", "S", "T").Value);
                // -214 is the code for an unregistered card.
                Assert.Equal(-214, pcx.GetInfo("2550000000999", 0, pcx.CreateAuthResponse()));
                // Баланс 1024.10 после покупки: баллы в копейках без потери копейки
                ars = pcx.CreateAuthResponse();
                // Trace: 1500.00 − 500.86 written off leaves 999.14. 5 percent of the 499.14 paid
                // in cash is 24.957, kept as 24.96, which gives 1024.10.
                Assert.Equal(0, pcx.AuthPoints(Purchase(pcx, 50086, false), ars));
                Assert.Equal("102410", pcx.FindCardInfoItem(ars.CardInfo, "BNS", "S", "T").Value);
                ars = pcx.CreateAuthResponse();
                Assert.Equal(0, pcx.GetInfo(TestPlace.Card, 0, ars));
                Assert.Equal("102410", pcx.FindCardInfoItem(ars.CardInfo, "BNS", "S", "T").Value);
            }
        }

        [Fact]
        public void GetInfoV1GivesTheMaximumForTheCheque()
        {
            using (new TestPlace("", PcxIni))
            {
                winpcx pcx = StartPcx();
                InfoRequest ir = pcx.CreateInfoRequest();
                ir.ClientID = TestPlace.Card;
                ChequeItem item = pcx.CreateChequeItem();
                item.Product = "A";
                item.Quantity = 1;
                item.Amount = "103510";
                ir.AddChequeItem(item);
                AuthResponse ars = pcx.CreateAuthResponse();
                // For an item of 1035.10, 1 percent is 10.351, rounded up to a minimum payment of
                // 11 rubles, so at most 1024.10 may be paid in points. The AB and BNS items of
                // type N carry that maximum too.
                Assert.Equal(0, pcx.GetInfo_V1(ir, ars));
                Assert.Equal("102410", ars.MaxChequePoints);
                Assert.Equal("102410", pcx.FindCardInfoItem(ars.CardInfo, "AB", "S", "N").Value);
                Assert.Equal("102410", pcx.FindCardInfoItem(ars.CardInfo, "BNS", "S", "N").Value);
                Assert.Equal(TestPlace.Card, pcx.FindCardInfoItem(ars.CardInfo, "EAN13", "S", "N").Value);
            }
        }

        [Fact]
        public void AuthPointsChecksThePointsAsked()
        {
            using (new TestPlace("", PcxIni))
            {
                winpcx pcx = StartPcx();
                AuthRequest arq = pcx.CreateAuthRequest();
                arq.ClientID = TestPlace.Card;
                PaymentItem points = pcx.CreatePaymentItem();
                points.PayMeans = "P";
                points.Amount = "100000";
                arq.AddPaymentItem(points);
                AuthResponse ars = pcx.CreateAuthResponse();
                // The request has no Amount, so the maximum returned is the whole balance, 150000.
                Assert.Equal(0, pcx.AuthPoints(arq, ars));
                Assert.Equal("150000", ars.MaxChequePoints);
                points.Amount = "200000";
                ars = pcx.CreateAuthResponse();
                // Asking for 200000 points against a balance of 150000 gives -151, and the
                // operator message is the text GetErrorMessage gives for that code. The balance
                // stays at 1500 after both calls.
                Assert.Equal(-151, pcx.AuthPoints_V1(arq, ars, 0));
                Assert.Equal(pcx.GetErrorMessage(-151), ars.OperatorMessage);
                Assert.Equal(1500m, ActiveBalance(pcx));
            }
        }

        [Fact]
        public void AuthPointsWritesOffOnAChequeWithItems()
        {
            using (new TestPlace("", PcxIni))
            {
                winpcx pcx = StartPcx();
                pcx.Terminal = "T1";
                pcx.Location = "L1";
                AuthResponse ars = pcx.CreateAuthResponse();
                // 1000 less its minimum payment of 10 allows 990, so MaxChequePoints is 99000. The
                // balance becomes 1500 − 500 + 25, where 25 is 5 percent of the 500 paid in cash.
                Assert.Equal(0, pcx.AuthPoints(Purchase(pcx, 50000, true), ars));
                // The Terminal and Location set on winpcx come back in the transaction.
                Assert.Equal("T1", ars.Transaction.Terminal);
                Assert.Equal("L1", ars.Transaction.Location);
                Assert.Equal("99000", ars.MaxChequePoints);
                Assert.NotEmpty(ars.TransactionID);
                Assert.Contains("Начислено баллов: 25", ars.ChequeMessage);
                Assert.Contains("Списано баллов: 500", ars.ChequeMessage);
                Assert.Equal(1025m, decimal.Parse(pcx.FindCardInfoItem(ars.CardInfo, "AB", "S", "T").Value));
                Assert.Equal(1025m, ActiveBalance(pcx));
            }
        }

        [Fact]
        public void AuthPointsWritesOffOnAChequeWithoutItems()
        {
            using (TestPlace place = new TestPlace("", PcxIni))
            {
                winpcx pcx = StartPcx();
                AuthResponse ars = pcx.CreateAuthResponse();
                Assert.Equal(0, pcx.AuthPoints(Purchase(pcx, 50000, false), ars));
                Assert.Equal("99000", ars.MaxChequePoints);
                Assert.Equal(1025m, ActiveBalance(pcx));
                place.Processing.Stop();
                // With the processing stopped, the same purchase returns 1 instead of 0.
                Assert.Equal(1, pcx.AuthPoints(Purchase(pcx, 50000, false), pcx.CreateAuthResponse()));
            }
        }

        [Fact]
        public void ReverseUndoesTheTransaction()
        {
            using (new TestPlace("", PcxIni))
            {
                winpcx pcx = StartPcx();
                AuthResponse ars = pcx.CreateAuthResponse();
                pcx.AuthPoints(Purchase(pcx, 30000, true), ars);
                // 1500 − 300 + 35, where the accrual of 35 is 5 percent of the 700 paid in cash.
                Assert.Equal(1235m, ActiveBalance(pcx));
                Assert.Equal(0, pcx.Reverse(ars.Transaction));
                Assert.Equal(1500m, ActiveBalance(pcx));
                // Reversing the same transaction a second time is refused with -212.
                Assert.Equal(-212, pcx.Reverse_V1(ars.Transaction, 0));
            }
        }

        [Fact]
        public void RefundGivesBackTheShareOfTheWriteOff()
        {
            using (new TestPlace("", PcxIni))
            {
                winpcx pcx = StartPcx();
                AuthResponse ars = pcx.CreateAuthResponse();
                pcx.AuthPoints(Purchase(pcx, 50000, false), ars);
                RefundRequest rrq = pcx.CreateRefundRequest();
                rrq.ClientID = TestPlace.Card;
                // A refund of 400 out of the 1000 purchase returns 400/1000 of the 500 written
                // off, which is 200. It takes back the same share of the 25 accrued, which is 10.
                rrq.Amount = "40000";
                rrq.OrigID = ars.TransactionID;
                Extension ext = pcx.CreateExtension();
                ext.Type = "PURCHASE_EXT_PARAMS";
                ext.AddParam("RECEIPT", "RET-1");
                rrq.AddExtension(ext);
                RefundResponse rrs = pcx.CreateRefundResponse();
                Assert.Equal(0, pcx.Refund(rrq, rrs));
                Assert.NotEmpty(rrs.TransactionID);
                Assert.Contains("200", rrs.OperatorMessage);
                Assert.Equal(1025m + 200m - 10m, ActiveBalance(pcx));
                rrq.OrigID = "unknown";
                // An OrigID the processing does not know gives -212, the same code seen for a
                // repeated reverse.
                Assert.Equal(-212, pcx.Refund_V1(rrq, pcx.CreateRefundResponse(), 0));
            }
        }

        [Fact]
        public void FindMethodsSearchTheGivenCollection()
        {
            // Runs without TestPlace or Init, since the Find methods are given their collections
            // directly.
            winpcx pcx = new winpcx();
            Collection payments = new Collection();
            PaymentItem cash = pcx.CreatePaymentItem();
            cash.PayMeans = "C";
            payments.AddItem(cash);
            Assert.Same(cash, pcx.FindPaymentItem(payments, "C"));
            Assert.Null(pcx.FindPaymentItem(payments, "N"));
            Collection extensions = new Collection();
            Extension ext = pcx.CreateExtension();
            ext.Type = "PURCHASE_EXT_PARAMS";
            extensions.AddItem(ext);
            Assert.Same(ext, pcx.FindExtension(extensions, "PURCHASE_EXT_PARAMS", 0));
            // The index picks among extensions of the given type, so index 1 finds nothing when
            // there is only one match.
            Assert.Null(pcx.FindExtension(extensions, "PURCHASE_EXT_PARAMS", 1));
            Collection formatted = new Collection();
            FmtCardInfoItem fmt = pcx.CreateCardInfoItem();
            fmt.Name = "AB";
            formatted.AddItem(fmt);
            Assert.Same(fmt, pcx.FindFmtCardInfoItem(formatted, "AB"));
            Assert.Null(pcx.FindFmtCardInfoItem(formatted, "BNS"));
            Assert.Null(pcx.FindCardInfoItem(new Collection(), "AB", "S", "T"));
            // SHA1 returns the lowercase hex digest of the text, here of abc.
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", pcx.SHA1("abc"));
        }
    }
}
