/*
 * Checks balance queries and setup of the SylaRia client against a processing that TestPlace
 * starts and can stop. Each test opens TestPlace in a using block, so its ini, log and processing
 * are disposed afterwards. Balances come back in rubles from Balance and in hundredths from
 * GetBalance100, and failures come back as negative codes with a text from GetMessage. The tests
 * read the ini and log files after StartSylaRia to check what it wrote.
 */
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
                // 150000 is the same 1500 rubles in hundredths, so the two calls must agree on the
                // scale.
                Assert.Equal(150000, sylaria.GetBalance100(TestPlace.Card));
            }
        }

        [Fact]
        public void UnregisteredCardAndStoppedProcessingGiveTheirCodes()
        {
            using (TestPlace place = new TestPlace())
            {
                global::SylaRia.SylaRia sylaria = place.StartSylaRia();
                // -3 is the code for a card the processing does not know, and -1 below is the code
                // for a processing that does not answer; each one leaves a text for GetMessage.
                Assert.Equal(-3, sylaria.GetBalance100("2550000000999"));
                Assert.NotEqual("", sylaria.GetMessage());
                place.Processing.Stop();
                Assert.Equal(-1, sylaria.GetBalance100(TestPlace.Card));
                Assert.Contains("недоступен", sylaria.GetMessage());
            }
        }

        [Fact]
        public void InitWritesMissingDefaultsAndReadsGivenValues()
        {
            // The ini text writes 2,5 with a comma and 7.5 with a dot, and both are expected to
            // read as the same kind of decimal.
            using (TestPlace place = new TestPlace("Ширина чека, мм = 80\nМинимальный процент оплаты покупки = 2,5\nПроцент начисления в offline = 7.5\n"))
            {
                global::SylaRia.SylaRia sylaria = place.StartSylaRia();
                string ini = File.ReadAllText("sylaria.ini");
                // None of these keys is in the given text, so Init must have written them to the
                // file with their default values.
                Assert.Contains("Время ожидания ответа процессинга, сек. = 5", ini);
                Assert.Contains("Домен пользователя на процессинге = BANKDOM", ini);
                Assert.Contains("Минимальная сумма оплаты покупки, руб. = 1", ini);
                Assert.Contains("Округлять минимальную сумму оплаты покупки = Да", ini);
                Assert.Contains("Период запроса на обновление программы, час. = 1", ini);
                Assert.Contains("Использовать прокси = Нет", ini);
                Assert.Equal("POS1", sylaria.GetParameter("Идентификатор кассы Партнера"));
                // GetAddParameter returns the value typed like its default: int 80, a decimal, and
                // bool true from the word Да.
                Assert.Equal(80, sylaria.GetAddParameter("Ширина чека, мм", 58));
                Assert.Equal(2.5m, sylaria.GetAddParameter("Минимальный процент оплаты покупки", 1m));
                Assert.Equal(7.5m, sylaria.GetAddParameter("Процент начисления в offline", 5m));
                Assert.True(sylaria.GetAddParameter("Округлять минимальную сумму оплаты покупки", false));
                // A key missing from the file returns the default and is appended to sylaria.ini,
                // as the next line checks.
                Assert.Equal("есть", sylaria.GetAddParameter("Новый параметр", "есть"));
                Assert.Contains("Новый параметр = есть", File.ReadAllText("sylaria.ini"));
            }
        }

        [Fact]
        public void LogBeginsWithHiddenSettingsAndNotesTheirChange()
        {
            using (TestPlace place = new TestPlace("Пароль пользователя на процессинге = секрет1\n"))
            {
                place.StartSylaRia();
                string[] log = File.ReadAllLines("sylaria.log");
                // The log opens with the settings, and both passwords show as ***. Neither the
                // given secret nor the FTP placeholder may appear anywhere in the log.
                Assert.Equal("Параметры настройки в sylaria.ini:", log[0]);
                Assert.Contains("Пароль пользователя на процессинге = ***", log);
                Assert.Contains("Пароль пользователя FTP = ***", log);
                Assert.DoesNotContain("секрет1", File.ReadAllText("sylaria.log"));
                Assert.DoesNotContain("<ftp-password>", File.ReadAllText("sylaria.log"));
                // WaitFor polls until the condition holds or the limit of 10 passes, because the
                // note in loyconq.log may appear after StartSylaRia has returned.
                TestPlace.WaitFor(() => File.Exists("loyconq.log") && File.ReadAllText("loyconq.log").Contains("недоступен"), 10);
                Assert.Contains("недоступен", File.ReadAllText("loyconq.log"));

                // A second start over an unchanged ini must not log a change. The edit below works
                // only because the first start wrote the default width 58 into the file.
                place.StartSylaRia();
                Assert.DoesNotContain("изменены", File.ReadAllText("sylaria.log"));
                File.WriteAllText("sylaria.ini", File.ReadAllText("sylaria.ini").Replace("Ширина чека, мм = 58", "Ширина чека, мм = 80"));
                place.StartSylaRia();
                Assert.Contains("Параметры настройки в sylaria.ini изменены:", File.ReadAllText("sylaria.log"));
            }
        }
    }
}
