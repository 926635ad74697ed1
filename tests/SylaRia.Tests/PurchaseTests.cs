/*
 * Covers sales through the SylaRia class: the maximum points payment for a sum or for items,
 * paying it with the Cheque variants, per-item shares, the item string format, the printed slip,
 * cancellation, and separate sales on two POSServ objects. A sale opens with GetMaxDiscount or a
 * call such as ChequeMax. That leaves state which Cheque, GetPoints, GetTransactionID and GetPrint
 * then read. Methods with the 100 suffix take and return hundredths. Each TestPlace starts the
 * card at 1500. The traced numbers fit a minimum payment of 1 percent of the sum, at least 1 ruble
 * and rounded up to whole rubles by default, and an accrual of 5 percent of the part paid
 * otherwise.
 */
using System;
using Xunit;
using SylaRiaClass = global::SylaRia.SylaRia;

namespace SylaRiaTests
{
    public class PurchaseTests
    {
        /// <summary>
        /// Builds an item of quantity 1 whose price and sum are both summ.
        /// </summary>
        private static global::SylaRia.Item NewItem(SylaRiaClass sylaria, string article, decimal summ, decimal minPayment)
        {
            global::SylaRia.Item item = sylaria.CreateItem();
            item.Article = article;
            item.Quantity = 1;
            item.Price = summ;
            item.Summ = summ;
            item.MinPayment = minPayment;
            return item;
        }

        [Fact]
        public void MaxDiscountLeavesTheMinimumPayment()
        {
            using (TestPlace place = new TestPlace())
            {
                SylaRiaClass sylaria = place.StartSylaRia();
                // This call returns the maximum of 990 without moving the balance, as the 1500 cap
                // for 3000 later on shows.
                Assert.Equal(990m, sylaria.Cheque(TestPlace.Card, 1000m));
                // 1 percent of 150.50 is 1.505, rounded up to 2, which leaves 148.50. For 50 the
                // 0.50 is raised to the 1-ruble minimum, and a sum of 0.50 cannot cover its own
                // minimum, so it gives 0.
                Assert.Equal(14850, sylaria.GetMaxDiscount100(TestPlace.Card, null, 15050));
                Assert.Equal(49m, sylaria.GetMaxDiscount(TestPlace.Card, null, 50m));
                Assert.Equal(0m, sylaria.GetMaxDiscount(TestPlace.Card, null, 0.5m));
                Assert.Equal(1500m, sylaria.GetMaxDiscount(TestPlace.Card, null, 3000m));
            }
            // With rounding off and a 0.30 minimum, 1 percent of 150.70 is 1.507, taken as 1.51,
            // so 149.19 remains. For 10 the 0.10 is raised to 0.30.
            using (TestPlace place = new TestPlace("Округлять минимальную сумму оплаты покупки = Нет\nМинимальная сумма оплаты покупки, руб. = 0.3\n"))
            {
                SylaRiaClass sylaria = place.StartSylaRia();
                Assert.Equal(149.19m, sylaria.GetMaxDiscount(TestPlace.Card, null, 150.70m));
                Assert.Equal(9.7m, sylaria.GetMaxDiscount(TestPlace.Card, null, 10m));
            }
        }

        [Fact]
        public void PaymentAcceptsAtMostTheMaximumAndMovesTheBalance()
        {
            using (TestPlace place = new TestPlace())
            {
                SylaRiaClass sylaria = place.StartSylaRia();
                Assert.Equal(990m, sylaria.GetMaxDiscount(TestPlace.Card, "10", 1000m));
                // Offering 1200 still pays only the 990 maximum. The 10 left is accrued at 5
                // percent, which is 0.5, so the balance is 1500 − 990 + 0.5.
                Assert.Equal(990m, sylaria.Cheque(1200m));
                Assert.Equal(0.5m, sylaria.GetPoints());
                Assert.Equal(50, sylaria.GetPoints100());
                Assert.NotEmpty(sylaria.GetTransactionID());
                Assert.Equal(510.5m, sylaria.GetBalance(TestPlace.Card));

                // 1.50 rounds up to a minimum of 2. Paying 50 accrues 5 percent of the other 100,
                // and the balance falls from 510.5 to 465.5.
                Assert.Equal(148m, sylaria.GetMaxDiscount(TestPlace.Card, "11", 150m));
                Assert.Equal(5000, sylaria.Cheque100(5000));
                Assert.Equal(5m, sylaria.GetBonus());
                Assert.Equal(465.5m, sylaria.GetBalance(TestPlace.Card));
                // No sale is open after the previous Cheque, so a further Cheque returns a
                // negative code.
                Assert.True(sylaria.Cheque(10m) < 0);
            }
        }

        [Fact]
        public void ModesMaxAndNo()
        {
            using (TestPlace place = new TestPlace())
            {
                SylaRiaClass sylaria = place.StartSylaRia();
                // ChequeMax opens the sale and returns its maximum. ChequeCom then pays 300 on the
                // same transaction.
                Assert.Equal(990m, sylaria.ChequeMax(TestPlace.Card, "20", 1000m));
                string opened = sylaria.GetTransactionID();
                Assert.NotEmpty(opened);
                Assert.Equal(300m, sylaria.ChequeCom(300m));
                Assert.Equal(opened, sylaria.GetTransactionID());
                // ChequeNo writes nothing off and accrues 5 percent of 200. Together with the 35
                // accrued on the 700 paid in the first sale, the balance is 1500 − 300 + 35 + 10.
                Assert.Equal(0m, sylaria.ChequeNo(TestPlace.Card, "21", 200m));
                Assert.Equal(10m, sylaria.GetPoints());
                Assert.Equal(1500m - 300m + 35m + 10m, sylaria.GetBalance(TestPlace.Card));
            }
        }

        [Fact]
        public void ItemsKeepTheirMinimumPaymentAndShareTheBonusPayment()
        {
            using (TestPlace place = new TestPlace())
            {
                SylaRiaClass sylaria = place.StartSylaRia();
                global::SylaRia.SylaRia.ArrayItems items = sylaria.CreateArrayItems();
                items.AddItem(NewItem(sylaria, "A", 600m, 100m));
                items.AddItem(NewItem(sylaria, "B", 400m, 400m));
                // A allows 600 − 100, and B, whose minimum is its whole sum, allows nothing, so
                // the maximum is 500.
                Assert.Equal(500m, sylaria.GetMaxDiscountItems(TestPlace.Card, null, items));
                global::SylaRia.Item[] cheque = { NewItem(sylaria, "A", 600m, 100m), NewItem(sylaria, "B", 400m, 0m) };
                Assert.Equal(900m, sylaria.ChequeItems(TestPlace.Card, "30", "get", cheque));
                // The 700 goes to A up to its 500 maximum, and the remaining 200 goes to B. That
                // leaves 100 and 200 to pay and accrues 5 percent of 300.
                Assert.Equal(700m, sylaria.Cheque(700m));
                Assert.Equal(500m, cheque[0].Discount);
                Assert.Equal(100m, cheque[0].SummDiscounted);
                Assert.Equal(200m, cheque[1].Discount);
                Assert.Equal(200m, cheque[1].SummDiscounted);
                Assert.Contains("500", sylaria.GetPrintItems());
                Assert.Equal(1500m - 700m + 15m, sylaria.GetBalance(TestPlace.Card));

                items.ClearItems();
                global::SylaRia.Item kopecks = NewItem(sylaria, "C", 12000m, 2000m);
                kopecks.Quantity = 2000;
                kopecks.Summ = 0;
                items.AddItem(kopecks);
                // The result matches 12000 × 2 − 2000: with Summ at zero the sum comes from the
                // price, and a quantity of 2000 counts as two.
                Assert.Equal(22000, sylaria.GetMaxDiscountItems100(TestPlace.Card, null, items));
            }
        }

        [Fact]
        public void ItemsStringRoundTripsAndLimitsTheMaximum()
        {
            using (TestPlace place = new TestPlace())
            {
                SylaRiaClass sylaria = place.StartSylaRia();
                // AddItem100 returns the number of items collected so far.
                Assert.Equal(1, sylaria.AddItem100("A", 12345m, 2000m));
                Assert.Equal(2, sylaria.AddItem100("B", 1050m, 500m));
                string line = sylaria.GetItems();
                SylaRiaClass other = place.StartSylaRia();
                // The string from GetItems parses back into the same items on a fresh instance.
                Assert.Equal(2, other.AddItemsString(line));
                Assert.Equal(line, other.GetItems());
                // The item string caps the maximum at 25000, below the 99000 that a plain 100000
                // would allow.
                Assert.Equal(25000, sylaria.GetMaxDiscountEx100(TestPlace.Card, null, 100000, "X;25000;1000|"));
            }
        }

        [Fact]
        public void SlipShowsTheSaleWithinTheSlipWidth()
        {
            using (TestPlace place = new TestPlace("Наименование торговой точки для чека = Магазин у дома\nАдрес торговой точки для чека = ул. Длинная, дом 1, корпус 2, строение 3\nПечатать в чеке экранное сообщение = Да\n"))
            {
                SylaRiaClass sylaria = place.StartSylaRia();
                sylaria.GetMaxDiscount(TestPlace.Card, "40", 1000m);
                sylaria.Cheque(100m);
                string slip = sylaria.GetPrint();
                // Every slip line must fit in 32 characters. The long address is wrapped, so it is
                // matched with the line breaks removed.
                foreach (string line in slip.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                    Assert.True(line.Length <= 32, line);
                Assert.Contains("Магазин у дома", slip);
                Assert.Contains("ул. Длинная, дом 1, корпус 2, строение 3", slip.Replace("\r\n", ""));
                Assert.Contains(TestPlace.Card, slip);
                // The expected figures are a sum of 1000, 100 paid in points, 45 accrued on the
                // 900 paid otherwise, and a balance of 1500 − 100 + 45 = 1445.
                Assert.Contains((1000m).ToString("0.00"), slip);
                Assert.Contains((100m).ToString("0.00"), slip);
                Assert.Contains((45m).ToString("0.00"), slip);
                Assert.Contains((1445m).ToString("0.00"), slip);
                // Printing the screen message is switched on, so its opening characters appear on
                // the slip.
                Assert.Contains(sylaria.GetMessage().Substring(0, 10), slip);
            }
        }

        [Fact]
        public void CancelUndoesTheTransactionAndRefusesAnUnknownOne()
        {
            using (TestPlace place = new TestPlace())
            {
                SylaRiaClass sylaria = place.StartSylaRia();
                sylaria.GetMaxDiscount(TestPlace.Card, "50", 1000m);
                sylaria.Cheque(400m);
                string transaction = sylaria.GetTransactionID();
                // 1500 − 400 + 30, where 30 is 5 percent of the 600 paid otherwise.
                Assert.Equal(1130m, sylaria.GetBalance(TestPlace.Card));
                Assert.Equal(0, sylaria.CancelTransaction(TestPlace.Card, transaction));
                Assert.Equal(1500m, sylaria.GetBalance(TestPlace.Card));
                // A transaction that is already cancelled and an unknown ID are both refused with
                // a negative code.
                Assert.True(sylaria.CancelTransaction(TestPlace.Card, transaction) < 0);
                Assert.True(sylaria.CancelTransaction(TestPlace.Card, "unknown") < 0);

                sylaria.GetMaxDiscount(TestPlace.Card, "51", 1000m);
                // Cancel drops the open sale, so the following Cheque has nothing to pay and the
                // balance is untouched.
                sylaria.Cancel();
                Assert.True(sylaria.Cheque(100m) < 0);
                Assert.Equal(1500m, sylaria.GetBalance(TestPlace.Card));
            }
        }

        [Fact]
        public void TwoPosPayTheirOwnSales()
        {
            using (TestPlace place = new TestPlace())
            {
                SylaRiaClass sylaria = place.StartSylaRia();
                // Each POSServ keeps its own sale, so both can open check 7 and pay separately.
                SylaRiaClass.POSServ first = sylaria.CreatePOSServ();
                first.POS = "A1";
                SylaRiaClass.POSServ second = sylaria.CreatePOSServ();
                second.POS = "B1";
                Assert.Equal(990m, sylaria.GetMaxDiscount2(TestPlace.Card, "7", 1000m, first));
                Assert.Equal(49500, sylaria.GetMaxDiscount100_2(TestPlace.Card, "7", 50000, second));
                Assert.Equal(100m, sylaria.Cheque2(100m, first));
                Assert.Equal(20000, sylaria.Cheque100_2(20000, second));
                Assert.Equal(45m, sylaria.GetPoints2(first));
                // 1500 hundredths is 5 percent of the 300 paid otherwise on the 500 sale. The
                // balance is 1500 − 100 + 45 − 200 + 15 = 1260.
                Assert.Equal(1500, sylaria.GetPoints100_2(second));
                Assert.NotEqual(sylaria.GetTransactionID2(first), sylaria.GetTransactionID2(second));
                Assert.Contains("100", sylaria.GetPrint2(first));
                Assert.NotEmpty(sylaria.GetMessage2(second));
                Assert.Equal(126000, sylaria.GetBalance100_2(TestPlace.Card, second));
                // Returning the whole 500 sale gives back the 200 it wrote off. Cancelling the
                // first sale as well restores 1500, so the return also takes back that sale's 15
                // accrual.
                Assert.Equal(200m, sylaria.GoodsReturn2(TestPlace.Card, "R7", 500m, "7", DateTime.Today, second));
                sylaria.CancelTransaction2(TestPlace.Card, sylaria.GetTransactionID2(first), first);
                Assert.Equal(1500m, sylaria.GetBalance2(TestPlace.Card, first));
            }
        }
    }
}
