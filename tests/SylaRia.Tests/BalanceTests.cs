using System.IO;
using Xunit;

namespace SylaRiaTests
{
    public class BalanceTests
    {
        [Fact]
        public void BalanceComesFromTheProcessing()
        {
            using (TestPlace place = new TestPlace())
            {
                global::SylaRia.SylaRia sylaria = place.StartSylaRia();
                Assert.Equal(1500m, sylaria.Balance(TestPlace.Card));
                Assert.Equal(150000, sylaria.GetBalance100(TestPlace.Card));
            }
        }
    }
}
