/*
 * Checks that sales made while the processing is stopped are saved to the Queue folder and sent
 * once the processing returns. QuickQueue shortens the sending period to 0.05 minutes and sets a
 * 10 percent offline accrual. Each test waits up to the WaitFor limit of 15 for Queue() to reach
 * zero.
 */
using System.IO;
using Xunit;
using SylaRiaClass = global::SylaRia.SylaRia;

namespace SylaRiaTests
{
    public class OfflineTests
    {
        private const string QuickQueue = "Период отправки сохраненных операций на процессинг, мин. = 0.05\nПроцент начисления в offline = 10\n";

        [Fact]
        public void SalesSavedOfflineAreSentByTheQueueThread()
        {
            using (TestPlace place = new TestPlace(QuickQueue))
            {
                SylaRiaClass sylaria = place.StartSylaRia();
                place.Processing.Stop();
                // -1 signals that the processing is unreachable. The Cheque that follows writes
                // nothing off and accrues 10 percent of 1000, which gives 100 points.
                Assert.Equal(-1m, sylaria.GetMaxDiscount(TestPlace.Card, "1", 1000m));
                Assert.Equal(0m, sylaria.Cheque(300m));
                Assert.Equal(100m, sylaria.GetPoints());
                Assert.Contains("100", sylaria.GetMessage());
                sylaria.GetMaxDiscount(TestPlace.Card, "2", 400m);
                Assert.Equal(0m, sylaria.Cheque(100m));
                Assert.Equal(40m, sylaria.GetPoints());
                Assert.Equal(2, sylaria.Queue());

                place.StartProcessing();
                TestPlace.WaitFor(() => sylaria.Queue() == 0, 15);
                Assert.Equal(0, sylaria.Queue());
                // Once the operations are sent, the processing credits 50 and 20, which is 5
                // percent of 1000 and of 400, not the 10 percent shown offline.
                Assert.Equal(1500m + 50m + 20m, sylaria.GetBalance(TestPlace.Card));
            }
        }

        [Fact]
        public void ResentOperationCountsOnce()
        {
            using (TestPlace place = new TestPlace(QuickQueue))
            {
                SylaRiaClass sylaria = place.StartSylaRia();
                place.Processing.Stop();
                sylaria.GetMaxDiscount(TestPlace.Card, "3", 1000m);
                sylaria.Cheque(0m);
                // The single saved operation is copied so that it can be written back after it has
                // been sent.
                string saved = Directory.GetFiles("Queue")[0];
                string copy = File.ReadAllText(saved);

                place.StartProcessing();
                TestPlace.WaitFor(() => sylaria.Queue() == 0, 15);
                // Writing the sent file back makes the queue send it again. The balance of 1550 =
                // 1500 + 50 shows that the processing counts it once.
                File.WriteAllText(saved, copy);
                TestPlace.WaitFor(() => sylaria.Queue() == 0, 15);
                Assert.Equal(0, sylaria.Queue());
                Assert.Equal(1550m, sylaria.GetBalance(TestPlace.Card));
            }
        }
    }
}
