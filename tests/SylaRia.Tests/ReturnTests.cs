/*
 * Checks bonus-payment returns against the processing stub that TestPlace starts, where the test
 * card begins at 1500. Each test opens a fresh TestPlace and gets an initialised SylaRia from it.
 * Most tests make a purchase first, then call a return method and read back the returned bonus,
 * GetPointsRet and the card balance. The expected figures fit the 5 percent rate written to
 * cards.txt.
 */
using System;
using Xunit;
using SylaRiaClass = global::SylaRia.SylaRia;

namespace SylaRiaTests
{
    public class ReturnTests
    {
        [Fact]
        public void ReturnInTwoPartsGivesBackTheBonusPaymentShare()
        {
            using (TestPlace place = new TestPlace())
            {
                SylaRiaClass sylaria = place.StartSylaRia();
                // Purchase "5" of 1000 is opened here and Cheque(500) settles 500 of it with
                // bonus. The expected balance 1025 equals 1500 - 500 + 25, the 25 being 5 percent
                // of the other 500.
                sylaria.GetMaxDiscount(TestPlace.Card, "5", 1000m);
                Assert.Equal(500m, sylaria.Cheque(500m));
                Assert.Equal(1025m, sylaria.GetBalance(TestPlace.Card));
                // Returning 400 of the 1000 is expected to give back 200, the same half share paid
                // with bonus, and to take back 10 accrued points, so 1025 + 200 - 10 = 1215.
                Assert.Equal(200m, sylaria.GoodsReturn(TestPlace.Card, "R1", 400m, "5", DateTime.Today));
                Assert.Equal(10m, sylaria.GetPointsRet());
                Assert.Equal(1215m, sylaria.GetBalance(TestPlace.Card));
                // The expected values of the 100 variant fit amounts in hundredths: 60000 is
                // 600.00 and 30000 is 300.00 returned. After this the whole 1000 has been returned
                // and 1215 + 300 - 15 = 1500.
                Assert.Equal(30000, sylaria.GoodsReturn100(TestPlace.Card, "R2", 60000, "5", DateTime.Today.ToString("dd.MM.yyyy")));
                Assert.Equal(15m, sylaria.GetPointsRet());
                Assert.Equal(1500m, sylaria.GetBalance(TestPlace.Card));
                // Nothing of the purchase is left to return, so a further return is expected to
                // yield 0 and leave the balance unchanged.
                Assert.Equal(0m, sylaria.GoodsReturn(TestPlace.Card, "R3", 100m, "5", DateTime.Today));
                Assert.Equal(1500m, sylaria.GetBalance(TestPlace.Card));
            }
        }

        [Fact]
        public void ItemReturnGivesBackTheItemsBonusPayment()
        {
            using (TestPlace place = new TestPlace())
            {
                SylaRiaClass sylaria = place.StartSylaRia();
                global::SylaRia.Item first = sylaria.CreateItem();
                first.Article = "A";
                first.Summ = 600m;
                first.MinPayment = 100m;
                global::SylaRia.Item second = sylaria.CreateItem();
                second.Article = "B";
                second.Summ = 400m;
                // Item A carries a MinPayment of 100, and both items are sent with purchase "6"
                // before the 500 bonus payment is made.
                sylaria.ChequeItems(TestPlace.Card, "6", "get", new[] { first, second });
                Assert.Equal(500m, sylaria.Cheque(500m));
                global::SylaRia.SylaRia.ArrayItems returned = sylaria.CreateArrayItems();
                global::SylaRia.Item half = sylaria.CreateItem();
                half.Article = "A";
                half.Price = 30000m;
                half.Quantity = 1000m;
                returned.AddItem(half);
                // The returned line names article A only, and the call is expected to give back
                // 25000, that is 250.00.
                Assert.Equal(25000, sylaria.GoodsReturnItems100(TestPlace.Card, "R6", "6", DateTime.Today.ToString("dd.MM.yyyy"), returned));
                Assert.Equal(7.5m, sylaria.GetPointsRet());
                // The expected balance spells out each step: start at 1500, subtract the 500 bonus
                // payment, add 25 accrued, add 250 returned and subtract the 7.5 points taken
                // back.
                Assert.Equal(1500m - 500m + 25m + 250m - 7.5m, sylaria.GetBalance(TestPlace.Card));
            }
        }

        [Fact]
        public void ReturnOfAnUnknownPurchaseIsRefused()
        {
            using (TestPlace place = new TestPlace())
            {
                SylaRiaClass sylaria = place.StartSylaRia();
                // Purchase "999" was never made on this card, so the return must come back
                // negative with a not-found message and leave the 1500 balance unchanged.
                Assert.True(sylaria.GoodsReturn(TestPlace.Card, "R9", 100m, "999", DateTime.Today) < 0);
                Assert.Contains("не найдена", sylaria.GetMessage());
                Assert.Equal(1500m, sylaria.GetBalance(TestPlace.Card));
            }
        }
    }
}
