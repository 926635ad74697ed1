using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Diagnostics;
using System.Timers;
using System.Runtime.InteropServices;
using System.Threading;

namespace SylaRia
{
    /// <summary>
    /// Класс, реализующий интерфейс SylaRia
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]

    public class SylaRia
    {
        /// <summary>
        /// Имя библиотеки, реализующей SylaRia
        /// </summary>
        private const string sDll = "SylaRiaWin";
        /// <summary>
        /// Имя файла рабочего интерфейса POS
        /// </summary>
        private const string sTerm = "LoyTerm";
        /// <summary>
        /// Имя файла обновления 
        /// </summary>
        private const string sUpd = "LoyUpd";
        /// <summary>
        /// Имя файла документации
        /// </summary>
        private const string sHelp = "SylaRiaHelp";
        /// <summary>
        /// Структура для хранения версии библиотеки, реализующей SylaRia
        /// </summary>
        private struct stVersion
        {
            /// <summary>
            /// Fields default to zero, so a version string that Str2Ver cannot split compares as
            /// 0.0.0.0.
            /// </summary>
            internal int Major;
            internal int Minor;
            internal int Release;
            internal int Build;
        }
        /// <summary>
        /// Структура для хранения параметров POS и связи с объектами
        /// </summary>
        internal struct SaleArray
        {
            /// <summary>
            /// One slot per register, keyed in the *2 methods by POS and BuisnessUnit only; OrgUnit
            /// is stored but never compared. Because this is a struct held in an array,
            /// saleArray[i].Sale = ... writes into the array element itself. Moving the slots into
            /// a List or copying an element into a local first would update a copy and lose the
            /// change.
            /// </summary>
            internal POSServ PosServ;
            internal Transaction Transaction;
            internal Sale Sale;
        }
        /// <summary>
        /// Скидка по выбранной транзакции
        /// </summary>
        internal int iRKDiscount;
        /// <summary>
        /// Признак начала транзакции 
        /// </summary>
        internal bool bRKTransStarted;
        /// <summary>
        /// Признак выполнения транзакции
        /// </summary>
        internal bool bRKTransComplete;
        /// <summary>
        /// Баланс карты при транзакции
        /// </summary>
        internal int iRKBalance;
        /// <summary>
        /// Лимит скидки, разрешенный при транзакции
        /// </summary>
        internal int iRKMaxDiscount;
        /// <summary>
        /// Бонуса, начисленные по транзакции
        /// </summary>
        internal decimal dRKBonus;
        /// <summary>
        /// Номер карты для отмены операции при отсутствии интернета
        /// </summary>
        internal long tmpCard;
        /// <summary>
        /// Сумма покупки для отмены операции при отсутствии интернета
        /// </summary>
        internal int tmpSumm;
        /// <summary>
        /// Объект, реализующий функции расчета скидки
        /// </summary>
        private Common cmn;
        /// <summary>
        /// Объект, реализующий поток запросов
        /// </summary>
        internal SylaRiaThread lct;
        /// <summary>
        /// Объект, реализующий поток очереди
        /// </summary>
        internal SylaRiaThread lctQueue;
        /// <summary>
        /// Таймер запуска очереди
        /// </summary>
        private System.Timers.Timer tmrQueue;
        /// <summary>
        /// Таймер запуска обновления
        /// </summary>
        private System.Timers.Timer tmrUpdate;
        /// <summary>
        /// Признак выполнения обновления
        /// </summary>
        private bool bUpdateProcess = false;
        /// <summary>
        /// Признак запуска обновления
        /// </summary>
        private bool bUpdaterStarted;
        /// <summary>
        /// Признак, что было обновление
        /// </summary>
        private bool bUpdated;
        /// <summary>
        /// Поток для запуска очереди
        /// </summary>
        private Thread trd;
        /// <summary>
        /// Номер карты
        /// </summary>
        internal string sRKCardNumber = "";
        /// <summary>
        /// Проверка номера карты на BIN-фильтры
        /// </summary>
        /// <param name="sCard">Номер карты без CRC</param>
        /// <returns></returns>
        internal bool ChequeBIN(string sCard)
        {
            // Файл с BIN-фильтрами
            string sFile = "loyconbins.ini";
            // BIN lines are matched as prefixes of sCard in file order. With a line "255" and
            // sCard "255000000123" the result is true. The file name is relative, so it is looked
            // up in the current directory, not in sWorkDir.
            string sBIN = "";
            lct.WriteLog("ChequeBIN: sCardIn = " + sCard);
            // With no filter file, every card is reported as not matching.
            if (!File.Exists(sFile))
                return false;
            TextReader tr = new StreamReader(sFile);
            while (true)
            {
                sBIN = tr.ReadLine();
                if (sBIN != null)
                    sBIN = sBIN.Trim();
                // Lines are trimmed first, so a blank or whitespace-only line ends the list just
                // as end of file does. Lines after it are never compared.
                if (sBIN == null | sBIN == string.Empty)
                    break;
                // A prefix longer than the card stops the scan rather than being skipped, so later
                // lines are not compared.
                if (sCard.Length >= sBIN.Length)
                {
                    if (sCard.Substring(0, sBIN.Length) == sBIN.Trim())
                    {
                        tr.Close();
                        return true;
                    }
                }
                else
                    break;
            }
            tr.Close();
            return false;
        }
        /// <summary>
        /// Формирование PAN карты
        /// </summary>
        /// <param name="sCard">Номер карты</param>
        /// <returns></returns>
        internal string GenPAN(string sCard)
        {
            // Appends one '0' to whatever is passed. No check digit is computed here, unlike in
            // GenCardNumber.
            return sCard + "0";
        }
        /// <summary>
        /// Рабочий каталог
        /// </summary>
        private string sWorkDir = "";
        /// <summary>
        /// Файл с настроечными параметрами SylaRia
        /// </summary>
        public string sIniFile = "sylaria.ini";
        /// <summary>
        /// Каталог для обновления (относительно sWorkDir)
        /// </summary>
        internal string sUpdateDir = "Update";
        /// <summary>
        /// Каталог для новых файлов обновления (относительно sUpdateDir)
        /// </summary>
        internal string sNewDir = "Update\\New";
        /// <summary>
        /// Каталог для файлов документации (относительно sWorkDir)
        /// </summary>
        internal string sDocDir = "Doc";

        /// <summary>
        /// Массив для хранения параметров POS и привязки к ним объектов
        /// </summary>
        internal SaleArray[] saleArray = new SaleArray[0];
        /// <summary>
        /// Создание объекта SylaRia
        /// </summary>
        public SylaRia()
        {

        }
        /// <summary>
        /// Создание объекта SylaRia с параметром от интерфейса терминала
        /// </summary>
        /// <param name="sTermVersion">Версия интерфейса терминала</param>
        public SylaRia(string sTermVersion)
        {
            // The library starts at once with sWorkDir still empty. sylaria.ini, the logs and the
            // Update directory are then resolved against the process's current directory.
            SylaRiaStart(sTermVersion);
        }

        /// <summary>
        /// Инициализация SylaRia
        /// </summary>
        public void Init()
        {
            // COM creation goes through the empty constructor, so nothing is set up until this
            // runs, and any call that uses lct before it throws NullReferenceException. Passing no
            // terminal version means the terminal and help modules are never checked for updates.
            SylaRiaStart(null);
        }
        /// <summary>
        /// Завершение работы с SylaRia
        /// </summary>
        public void Done()
        {
            this.Close();
        }
        /// <summary>
        /// Определение текущего баланса карты
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <returns>Баланса карты ("0", если ошибка или карта не зарегистрирована)</returns>
        public decimal Balance(string sCardNumber)
        {
            return lct.Cheque(sCardNumber);
        }
        /// <summary>
        /// Отмена текущей транзакции
        /// </summary>
        public void Cancel()
        {
            lct.Cancel();
        }
        /// <summary>
        /// Задание рабочего каталога
        /// </summary>
        /// <param name="sWD">Полный путь к каталогу</param>
        public void SetWorkDir(string sWD)
        {
            // Задаем рабочий каталог
            sWorkDir = sWD;
            // sWD must be non-empty, or Substring throws ArgumentOutOfRangeException. A trailing
            // backslash is added so file names can be appended directly: "D:\Pos" becomes
            // "D:\Pos\" and the ini path "D:\Pos\sylaria.ini". Call this before Init, because the
            // Update paths are fixed when Init runs.
            if (sWorkDir.Substring(sWorkDir.Length - 1, 1) != "\\")
                sWorkDir = sWorkDir + "\\";
            // Файл с настроечными параметрами SylaRia
            sIniFile = sWorkDir + "sylaria.ini";
        }

        /// <summary>
        /// Расчет доступной суммы скидки оплаты покупки бонусами по текущей транзакции
        /// </summary>
        /// <param name="dDiscount">Предложенная сумма скидки оплаты покупки</param>
        /// <returns>Допустимая сумма скидки оплаты покупки</returns>
        public decimal Cheque(decimal dDiscount)
        {
            return lct.Cheque(dDiscount);
        }
        /// <summary>
        /// Расчет доступной суммы скидки оплаты покупки бонусами по текущей транзакции
        /// </summary>
        /// <param name="dDiscount">Предложенная сумма скидки оплаты покупки</param>
        /// <returns>Допустимая сумма скидки оплаты покупки</returns>
        public decimal ChequeCom(decimal dDiscount)
        {
            // This is the same call as Cheque(decimal) under a distinct name. COM interop exports
            // overloads under altered names, so late-bound callers rely on distinct names.
            return lct.Cheque(dDiscount);
        }
        /// <summary>
        /// Расчет максимально допустимой суммы скидки оплаты покупки бонусами
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="dChequeSum">Сумма чека</param>
        /// <returns></returns>
        public decimal Cheque(string sCardNumber, decimal dChequeSum)
        {
            return Cheque(sCardNumber, null, dChequeSum);
        }
        /// <summary>
        /// Расчет максимально допустимой суммы скидки оплаты покупки бонусами
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="dChequeSum">Сумма чека</param>
        /// <param name="sDiscountMode">Режим выполнения</param>
        ///                             "get": не создавать транзакцию
        ///                             "max": создавать транзакцию и запросить лимит скидки оплаты бонусами
        /// <returns></returns>
        public decimal Cheque(string sCardNumber, decimal dChequeSum, string sDiscountMode)
        {
            return Cheque(sCardNumber, null, dChequeSum, sDiscountMode);
        }
        /// <summary>
        /// Расчет максимально допустимой суммы скидки оплаты покупки бонусами
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="sChequeNumber">Номер чека (если NULL, то расчет без создания транзакции)</param>
        /// <param name="dChequeSum">Сумма чека</param>
        /// <returns></returns>
        public decimal Cheque(string sCardNumber, string sChequeNumber, decimal dChequeSum)
        {
            // The overloads without a mode end here with "get". Only ChequeMax and ChequeNo choose
            // another mode.
            return Cheque(sCardNumber, sChequeNumber, dChequeSum, "get");
        }
        /// <summary>
        /// Расчет максимально допустимой суммы скидки оплаты покупки бонусами
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="sChequeNumber">Номер чека (если NULL, то расчет без создания транзакции)</param>
        /// <param name="dChequeSum">Сумма чека</param>
        /// <param name="sDiscountMode">Режим выполнения</param>
        ///                             "get": не создавать транзакцию
        ///                             "max": создавать транзакцию и запросить лимит скидки оплаты бонусами
        /// <returns></returns>
        public decimal Cheque(
            string sCardNumber,
            string sChequeNumber,
            decimal dChequeSum,
            string sDiscountMode)
        {
            return lct.Cheque(
                sCardNumber,
                sChequeNumber,
                dChequeSum,
                sDiscountMode);
        }
        /// <summary>
        /// Расчет максимально допустимой суммы скидки оплаты покупки бонусами с учетом скидок
        /// по отдельным категориям товара
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="sChequeNumber">Номер чека (если NULL, то расчет без создания транзакции)</param>
        /// <param name="dChequeSum">Сумма чека</param>
        /// <param name="sDiscountMode">Режим выполнения</param>
        ///                             "get": не создавать транзакцию
        ///                             "max": создавать транзакцию и запросить лимит скидки оплаты бонусами
        /// <param name="sItemsString">Строка товаров из add.items</param>
        /// <returns></returns>
        public decimal ChequeEx(
            string sCardNumber,
            string sChequeNumber,
            decimal dChequeSum,
            string sDiscountMode,
            string sItemsString)
        {
            return lct.ChequeEx(
                sCardNumber,
                sChequeNumber,
                dChequeSum,
                sDiscountMode,
                sItemsString);

        }
        /// <summary>
        /// Расчет с учетом списка товаров
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="sChequeNumber">Номер чека (если NULL, то расчет без создания транзакции)</param>
        /// <param name="sDiscountMode">Режим выполнения</param>
        ///                             "get": не создавать транзакцию
        ///                             "max": создавать транзакцию и запросить лимит скидки оплаты бонусами
        /// <param name="itItems">Массив список товаров</param>
        /// <returns></returns>
        public decimal ChequeItems(
            string sCardNumber,
            string sChequeNumber,
            string sDiscountMode,
            Item[] itItems)
        {
            return lct.ChequeItems(
                sCardNumber,
                sChequeNumber,
                sDiscountMode,
                itItems);
        }
        /// <summary>
        /// Расчет максимально допустимой суммы скидки оплаты покупки бонусами
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="sChequeNumber">Номер чека (если NULL, то расчет без создания транзакции)</param>
        /// <param name="dChequeSum">Сумма чека</param>
        /// <returns></returns>
        public decimal ChequeMax(
            string sCardNumber,
            string sChequeNumber,
            decimal dChequeSum)
        {
            return lct.Cheque(
                sCardNumber, 
                sChequeNumber, 
                dChequeSum,
                "max");
        }
        /// <summary>
        /// Расчет максимально допустимой суммы скидки оплаты покупки бонусами
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="sChequeNumber">Номер чека (если NULL, то расчет без создания транзакции)</param>
        /// <param name="dChequeSum">Сумма чека</param>
        /// <returns></returns>
        public decimal ChequeNo(
            string sCardNumber,
            string sChequeNumber,
            decimal dChequeSum)
        {
            return lct.Cheque(
                sCardNumber,
                sChequeNumber,
                dChequeSum,
                "no");
        }

        /// <summary>
        /// Закрытие настроек в sylaria.ini при исключениях COM
        /// </summary>
        public void Close()
        {
            lct.Close();
        }

        /// <summary>
        /// Получение информации о параметре. Если параметра нет - он добавляется в sylaria.ini
        /// </summary>
        /// <param name="sName">Имя параметра</param>
        /// <param name="sValue">Значение параметра по умолчанию если параметра нет в sylaria.ini</param>
        /// <returns>Значение параметра</returns>
        public string GetAddParameter(string sName, string sValue)
        {
            // A missing key is written to sylaria.ini with the default, so after the first start
            // the file lists every setting that is read. An existing key wins even when its value
            // is empty or unparsable; what comes back then depends on Str2Int, Str2Decimal or
            // Str2Bool.
            if (ExistsParameter(sName))
                return GetParameter(sName);
            else
            {
                SetParameter(sName, sValue);
                return sValue;
            }
        }
        /// <summary>
        /// Получение информации о параметре. Если параметра нет - он добавляется в sylaria.ini
        /// </summary>
        /// <param name="sName">Имя параметра</param>
        /// <param name="iValue">Значение параметра по умолчанию если параметра нет в sylaria.ini</param>
        /// <returns>Значение параметра</returns>
        public int GetAddParameter(string sName, int iValue)
        {
            if (ExistsParameter(sName))
                return GetIntParameter(sName);
            else
            {
                SetParameter(sName, iValue);
                return iValue;
            }
        }
        /// <summary>
        /// Получение информации о параметре. Если параметра нет - он добавляется в sylaria.ini
        /// </summary>
        /// <param name="sName">Имя параметра</param>
        /// <param name="dValue">Значение параметра по умолчанию если параметра нет в sylaria.ini</param>
        /// <returns>Значение параметра</returns>
        public decimal GetAddParameter(string sName, decimal dValue)
        {
            if (ExistsParameter(sName))
                return GetDecimalParameter(sName);
            else
            {
                SetParameter(sName, dValue);
                return dValue;
            }
        }
        /// <summary>
        /// Получение информации о параметре. Если параметра нет - он добавляется в sylaria.ini
        /// </summary>
        /// <param name="sName">Имя параметра</param>
        /// <param name="bValue">Значение параметра по умолчанию если параметра нет в sylaria.ini</param>
        /// <returns>Значение параметра</returns>
        public bool GetAddParameter(string sName, bool bValue)
        {
            if (ExistsParameter(sName))
                return GetBoolParameter(sName);
            else
            {
                SetParameter(sName, bValue);
                return bValue;
            }
        }

        /// <summary>
        /// Определение текущего баланса карты
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <returns>Баланса карты ("0", если ошибка или карта не зарегистрирована)</returns>
        public decimal GetBalance(string sCardNumber)
        {
            return lct.Cheque(sCardNumber);
        }
        /// <summary>
        /// Запрос начисленных бонусов по транзакции
        /// </summary>
        /// <returns>Сумма бонусов по последней транзакции</returns>
        public decimal GetBonus()
        {
            return lct.GetPoints();
        }
        /// <summary>
        /// Расчет максимально допустимой суммы скидки оплаты покупки бонусами
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="sChequeNumber">Номер чека (если NULL, то расчет без создания транзакции)</param>
        /// <param name="dChequeSum">Сумма чека</param>
        /// <returns></returns>
        public decimal GetMaxDiscount(
            string sCardNumber,
            string sChequeNumber,
            decimal dChequeSum)
        {
            return Cheque(
                sCardNumber,
                sChequeNumber,
                dChequeSum,
                "get");
        }

        // Методы с дополнительными параметрами POS
        /// <summary>
        /// Определение текущего баланса карты
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="posObj">Объект POS</param>
        /// <returns>Баланса карты ("0", если ошибка или карта не зарегистрирована)</returns>
        public decimal GetBalance2(string sCardNumber, System.Object posObj)
        {
            // posObj must be a POSServ, normally from CreatePOSServ; anything else makes the cast
            // throw InvalidCastException. The register identifiers go into lct.cmn before the
            // request because one lct serves every register. This balance request neither loads
            // nor stores a saleArray slot.
            POSServ poss = (POSServ) posObj;
            lct.cmn.sOrganization = poss.OrgUnit;
            lct.cmn.sBusinessUnit = poss.BuisnessUnit;
            lct.cmn.sPOS = poss.POS;
            return lct.Cheque(sCardNumber);
        }

        /// <summary>
        /// Расчет максимально допустимой суммы скидки оплаты покупки бонусами
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="sChequeNumber">Номер чека (если NULL, то расчет без создания транзакции)</param>
        /// <param name="dChequeSum">Сумма чека</param>
        /// <param name="posObj">Объект POS</param>
        /// <returns></returns>
        public decimal GetMaxDiscount2(
            string sCardNumber,
            string sChequeNumber,
            decimal dChequeSum,
            System.Object posObj)
        {
            POSServ poss = (POSServ)posObj;
            lct.cmn.sOrganization = poss.OrgUnit;
            lct.cmn.sBusinessUnit = poss.BuisnessUnit;
            lct.cmn.sPOS = poss.POS;
            // No slot is loaded before this request, so it starts from whatever Sale and
            // Transaction lct holds now. Whatever the request leaves there becomes this register's
            // slot below.
            decimal ret = Cheque(
                sCardNumber,
                sChequeNumber,
                dChequeSum,
                "get");
            bool bNew = true;
            // Save lct's Sale and Transaction into this register's slot, so a later *2 call for
            // the same register can restore them after other registers have used the shared lct.
            // The loop does not break early, but at most one slot can match.
            for (int i = 0; i < saleArray.Length; i++)
                if (saleArray[i].PosServ.POS == poss.POS & saleArray[i].PosServ.BuisnessUnit == poss.BuisnessUnit)
                {// если есть такая касса
                    bNew = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            if (bNew)
            {//если такой кассы нет
                // No slot yet, so the array grows by one with the existing slots copied first. For
                // example, 2 slots become 3 with the new register last. Slots are added only when
                // none matched, so a POS/BuisnessUnit pair never appears twice.
                SaleArray[] _sa = new SylaRia.SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(_sa, 0);
                _sa[_sa.Length - 1] = new SylaRia.SaleArray();
                _sa[_sa.Length - 1].PosServ = poss;
                _sa[_sa.Length - 1].Sale = lct.Sale;
                _sa[_sa.Length - 1].Transaction = lct.Transaction;
                saleArray = _sa;
            }
            return ret;
        }

        /// <summary>
        /// Расчет доступной суммы скидки оплаты покупки бонусами по текущей транзакции
        /// </summary>
        /// <param name="dDiscount">Предложенная сумма скидки оплаты покупки</param>
        /// <param name="posObj">Объект POS</param>
        /// <returns>Допустимая сумма скидки оплаты покупки</returns>
        public decimal Cheque2(decimal dDiscount, System.Object posObj)
        {
            POSServ poss = (POSServ)posObj;
            lct.cmn.sOrganization = poss.OrgUnit;
            lct.cmn.sBusinessUnit = poss.BuisnessUnit;
            lct.cmn.sPOS = poss.POS;
            // Restore this register's Sale and Transaction before the request. With no slot yet,
            // lct keeps what the previous call left.
            for (int i = 0; i < saleArray.Length; i++)
                if (saleArray[i].PosServ.POS == poss.POS & saleArray[i].PosServ.BuisnessUnit == poss.BuisnessUnit)
                {// подгружаем из saleArray объекты для данной кассы
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction = saleArray[i].Transaction;
                }
            // The request may replace Sale and Transaction, so they are saved back into the slot
            // below.
            decimal ret = lct.Cheque(dDiscount);
            // сохраняем объекты в saleArray
            bool bNew = true;
            for (int i= 0; i < saleArray.Length; i++)
                if (saleArray[i].PosServ.POS == poss.POS & saleArray[i].PosServ.BuisnessUnit == poss.BuisnessUnit)
                {// если есть такая касса
                    bNew = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            if (bNew)
            {// если такой кассы нет
                SaleArray[] _sa = new SylaRia.SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(_sa, 0);
                _sa[_sa.Length - 1] = new SylaRia.SaleArray();
                _sa[_sa.Length - 1].PosServ = poss;
                _sa[_sa.Length - 1].Sale = lct.Sale;
                _sa[_sa.Length - 1].Transaction = lct.Transaction;
                saleArray = _sa;
            }
            return ret;
        }

        /// <summary>
        /// Запрос сообщения, рассчитанного процессингом
        /// </summary>
        /// <returns>Последнее сообщение процессинга</returns>
        public string GetMessage2(System.Object posObj)
        {
            POSServ poss = (POSServ)posObj;
            lct.cmn.sOrganization = poss.OrgUnit;
            lct.cmn.sBusinessUnit = poss.BuisnessUnit;
            lct.cmn.sPOS = poss.POS;
            // подгружаем из saleArray объекты для данной кассы
            for (int i = 0; i < saleArray.Length; i++)
                if (saleArray[i].PosServ.POS == poss.POS & saleArray[i].PosServ.BuisnessUnit == poss.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction = saleArray[i].Transaction;
                }
            // Read-only requests restore the slot but never save back. lct then keeps this
            // register's objects until the next call.
            return lct.GetMessage();
        }

        /// <summary>
        /// Запрос начисленных бонусов по транзакции
        /// </summary>
        /// <param name="posObj">Объект POS</param>
        /// <returns>Сумма бонусов по последней транзакции</returns>
        public decimal GetPoints2(System.Object posObj)
        {
            POSServ poss = (POSServ)posObj;
            lct.cmn.sOrganization = poss.OrgUnit;
            lct.cmn.sBusinessUnit = poss.BuisnessUnit;
            lct.cmn.sPOS = poss.POS;
            // подгружаем из saleArray объекты для данной кассы
            for (int i = 0; i < saleArray.Length; i++)
                if (saleArray[i].PosServ.POS == poss.POS & saleArray[i].PosServ.BuisnessUnit == poss.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction = saleArray[i].Transaction;
                }
            return lct.GetPoints(); 
        }

        /// <summary>
        /// Запрос на печать сгенерированного процессингом текста
        /// </summary>
        /// <param name="posObj">Объект POS</param>
        /// <returns>Текст для печати, сгенерированный процессингом</returns>
        public string GetPrint2(System.Object posObj)
        {
            POSServ poss = (POSServ)posObj;
            lct.cmn.sOrganization = poss.OrgUnit;
            lct.cmn.sBusinessUnit = poss.BuisnessUnit;
            lct.cmn.sPOS = poss.POS;
            // подгружаем из saleArray объекты для данной кассы
            for (int i = 0; i < saleArray.Length; i++)
                if (saleArray[i].PosServ.POS == poss.POS & saleArray[i].PosServ.BuisnessUnit == poss.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction = saleArray[i].Transaction;
                }
            return lct.GetPrint();
        }

        /// <summary>
        /// Запрос транзакции для печати
        /// </summary>
        /// <param name="posObj">Объект POS</param>
        /// <returns>Номер транзакции</returns>
        public string GetTransactionID2(System.Object posObj)
        {
            POSServ poss = (POSServ)posObj;
            lct.cmn.sOrganization = poss.OrgUnit;
            lct.cmn.sBusinessUnit = poss.BuisnessUnit;
            lct.cmn.sPOS = poss.POS;
            // подгружаем из saleArray объекты для данной кассы
            for (int i = 0; i < saleArray.Length; i++)
                if (saleArray[i].PosServ.POS == poss.POS & saleArray[i].PosServ.BuisnessUnit == poss.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction = saleArray[i].Transaction;
                }
            return lct.GetTransactionID();
        }

        /// <summary>
        /// Отмена текущей транзакции в процессинге
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="posObj">Объект POS</param>
        public void CancelTransaction2(string sCardNumber, string sTRansID, System.Object posObj)
        {
            // Cancellation works from the card and transaction ID passed in. No saleArray slot is
            // loaded or saved.
            POSServ poss = (POSServ)posObj;
            lct.cmn.sOrganization = poss.OrgUnit;
            lct.cmn.sBusinessUnit = poss.BuisnessUnit;
            lct.cmn.sPOS = poss.POS;
            lct.Cancel(sCardNumber, sTRansID);
        }

        /// <summary>
        /// Расчет максимально допустимой суммы скидки оплаты покупки бонусами на товары из корзины
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="sChequeNumber">Номер чека (если NULL, то расчет без создания транзакции)</param>
        /// <param name="oaiItems">Товары из таблицы корзины</param>
        /// <param name="posObj">Объект POS</param>
        /// <returns></returns>
        public decimal GetMaxDiscountItems2(
            string sCardNumber,
            string sChequeNumber,
            System.Object oaiItems,
            System.Object posObj)
        {
            POSServ poss = (POSServ)posObj;
            lct.cmn.sOrganization = poss.OrgUnit;
            lct.cmn.sBusinessUnit = poss.BuisnessUnit;
            lct.cmn.sPOS = poss.POS;
            // oaiItems must be an ArrayItems and every element an Item, or the casts throw
            // InvalidCastException. Amounts are passed on unscaled here, unlike the *100 variants.
            ArrayItems ai = (ArrayItems)oaiItems;
            Item[] itItems = new Item[ai.GetCount()];
            for (int i = 0; i < ai.GetCount(); i++)
            {
                itItems[i] = ai.GetItemAt(i);
            }
            decimal ret = ChequeItems(
                sCardNumber,
                sChequeNumber,
                "get",
                itItems);
            bool bNew = true;
            for (int i = 0; i < saleArray.Length; i++)
                if (saleArray[i].PosServ.POS == poss.POS & saleArray[i].PosServ.BuisnessUnit == poss.BuisnessUnit)
                { // если есть такая касса
                    bNew = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            if (bNew)
            {//если такой кассы нет
                SaleArray[] _sa = new SylaRia.SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(_sa, 0);
                _sa[_sa.Length - 1] = new SylaRia.SaleArray();
                _sa[_sa.Length - 1].PosServ = poss;
                _sa[_sa.Length - 1].Sale = lct.Sale;
                _sa[_sa.Length - 1].Transaction = lct.Transaction;
                saleArray = _sa;
            }
            return ret;
        }

        /// <summary>
        /// Оформление возврата
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="sReturnNumber">Номер вовзрата</param>
        /// <param name="dReturnSum">Сумма возврата</param>
        /// <param name="sPurchaseNumber">Номер покупки</param>
        /// <param name="dtPurchaseDate">Дата покупки</param>
        /// <param name="posObj">Объект POS</param>
        /// <returns>Возврат списанных с процессинга бонусов</returns>
        public decimal GoodsReturn2(
            string sCardNumber,
            string sReturnNumber,
            decimal dReturnSum,
            string sPurchaseNumber,
            DateTime dtPurchaseDate,
            System.Object posObj)
        {
            POSServ poss = (POSServ)posObj;
            lct.cmn.sOrganization = poss.OrgUnit;
            lct.cmn.sBusinessUnit = poss.BuisnessUnit;
            lct.cmn.sPOS = poss.POS;
            decimal ret = lct.GoodsReturn(
                sCardNumber,
                sReturnNumber,
                dReturnSum,
                sPurchaseNumber,
                dtPurchaseDate);
            bool bNew = true;
            for (int i = 0; i < saleArray.Length; i++)
                if (saleArray[i].PosServ.POS == poss.POS & saleArray[i].PosServ.BuisnessUnit == poss.BuisnessUnit)
                { //если есть такая касса
                    bNew = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            if (bNew)
            {//если такой кассы нет
                SaleArray[] _sa = new SylaRia.SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(_sa, 0);
                _sa[_sa.Length - 1] = new SylaRia.SaleArray();
                _sa[_sa.Length - 1].PosServ = poss;
                _sa[_sa.Length - 1].Sale = lct.Sale;
                _sa[_sa.Length - 1].Transaction = lct.Transaction;
                saleArray = _sa;
            }
            return ret;
        }

        /// <summary>
        /// Оформление возврата с указанием товара
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="sReturnNumber">Номер возврата</param>
        /// <param name="sPurchaseNumber">Номер покупки (если NULL, то расчет без создания транзакции)</param>
        /// <param name="dtPurchaseDate">Дата покупки</param>
        /// <param name="oaiItems">Товары из таблицы корзины</param>
        /// <param name="posObj">Объект POS</param>
        /// <returns></returns>
        public decimal GoodsReturnItems2(
            string sCardNumber,
            string sReturnNumber,
            string sPurchaseNumber,
            DateTime dtPurchaseDate,
            System.Object oaiItems,
            System.Object posObj)
        {
            POSServ poss = (POSServ)posObj;
            lct.cmn.sOrganization = poss.OrgUnit;
            lct.cmn.sBusinessUnit = poss.BuisnessUnit;
            lct.cmn.sPOS = poss.POS;
            ArrayItems ai = (ArrayItems)oaiItems;
            Item[] itItems = new Item[ai.GetCount()];
            for (int i = 0; i < ai.GetCount(); i++)
            {
                itItems[i] = ai.GetItemAt(i);
            }
            decimal ret = lct.GoodsReturnItems(
                sCardNumber,
                sReturnNumber,
                sPurchaseNumber,
                dtPurchaseDate,
                itItems);
            bool bNew = true;
            for (int i = 0; i < saleArray.Length; i++)
                if (saleArray[i].PosServ.POS == poss.POS & saleArray[i].PosServ.BuisnessUnit == poss.BuisnessUnit)
                { //если есть такая касса
                    bNew = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            if (bNew)
            {//если такой кассы нет
                SaleArray[] _sa = new SylaRia.SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(_sa, 0);
                _sa[_sa.Length - 1] = new SylaRia.SaleArray();
                _sa[_sa.Length - 1].PosServ = poss;
                _sa[_sa.Length - 1].Sale = lct.Sale;
                _sa[_sa.Length - 1].Transaction = lct.Transaction;
                saleArray = _sa;
            }
            return ret;
        }

        /// <summary>
        /// Создание объекта POS для организации связи с объектами SylaRia
	    /// </summary>
        /// <returns>Объект POS</returns>
        public POSServ CreatePOSServ()
        {
            return new POSServ();
        }

        /// <summary>
        /// Определение текущего баланса карты в копейках
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="posObj">Объект POS</param>
        /// <returns>Балансе карты ("0", если ошибка или карта не зарегистрирована)</returns>
        public int GetBalance100_2(string sCardNumber, System.Object posObj)
        {
            POSServ poss = (POSServ) posObj;
            lct.cmn.sOrganization = poss.OrgUnit;
            lct.cmn.sBusinessUnit = poss.BuisnessUnit;
            lct.cmn.sPOS = poss.POS;
            // Non-negative balances are scaled to kopecks, for example 123.45 becomes 12345.
            // Negative results pass through unscaled.
            decimal dReturn = lct.Cheque(sCardNumber);
            if (dReturn >= 0)
                return Convert.ToInt32(dReturn * 100);
            else
                return Convert.ToInt32(dReturn);
        }

        /// <summary>
        /// Расчет максимально допустимой суммы скидки оплаты покупки бонусами
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="sChequeNumber">Номер чека (если NULL, то расчет без создания транзакции)</param>
        /// <param name="dChequeSum">Сумма чека в копейках</param>
        /// <param name="posObj">Объект POS</param>
        /// <returns></returns>
        public int GetMaxDiscount100_2(
            string sCardNumber,
            string sChequeNumber,
            int dChequeSum,
            System.Object posObj)
        {
            POSServ poss = (POSServ)posObj;
            lct.cmn.sOrganization = poss.OrgUnit;
            lct.cmn.sBusinessUnit = poss.BuisnessUnit;
            lct.cmn.sPOS = poss.POS;
            // dChequeSum is an int in kopecks and is passed on unconverted, because
            // GetMaxDiscount100 does the division itself.
            int iReturn = GetMaxDiscount100(
                sCardNumber,
                sChequeNumber,
                dChequeSum);
            bool bNew = true;
            for (int i = 0; i < saleArray.Length; i++)
                if (saleArray[i].PosServ.POS == poss.POS & saleArray[i].PosServ.BuisnessUnit == poss.BuisnessUnit)
                { // если есть такая касса
                    bNew = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            if (bNew)
            {//если такой кассы нет
                SaleArray[] _sa = new SylaRia.SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(_sa, 0);
                _sa[_sa.Length - 1] = new SylaRia.SaleArray();
                _sa[_sa.Length - 1].PosServ = poss;
                _sa[_sa.Length - 1].Sale = lct.Sale;
                _sa[_sa.Length - 1].Transaction = lct.Transaction;
                saleArray = _sa;
            }
            return iReturn;
        }

        /// <summary>
        /// Расчет доступной суммы скидки оплаты покупки бонусами по текущей транзакции в копейках
        /// </summary>
        /// <param name="dDiscount">Предложенная сумма скидки оплаты покупки в копейках</param>
        /// <param name="posObj">Объект POS</param>
        /// <returns>Допустимая сумма скидки оплаты покупки в копейках</returns>
        public int Cheque100_2 (int dDiscount, System.Object posObj)
        {
            POSServ poss = (POSServ)posObj;
            lct.cmn.sOrganization = poss.OrgUnit;
            lct.cmn.sBusinessUnit = poss.BuisnessUnit;
            lct.cmn.sPOS = poss.POS;
            for (int i = 0; i < saleArray.Length; i++)
                if (saleArray[i].PosServ.POS == poss.POS & saleArray[i].PosServ.BuisnessUnit == poss.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction = saleArray[i].Transaction;
                }
            int ret = Cheque100(dDiscount);
            // сохраняем объекты в saleArray
            bool bNew = true;
            for (int i = 0; i < saleArray.Length; i++)
                if (saleArray[i].PosServ.POS == poss.POS & saleArray[i].PosServ.BuisnessUnit == poss.BuisnessUnit)
                { // если есть такая касса
                    bNew = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            if (bNew)
            {//если такой кассы нет
                SaleArray[] _sa = new SylaRia.SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(_sa, 0);
                _sa[_sa.Length - 1] = new SylaRia.SaleArray();
                _sa[_sa.Length - 1].PosServ = poss;
                _sa[_sa.Length - 1].Sale = lct.Sale;
                _sa[_sa.Length - 1].Transaction = lct.Transaction;
                saleArray = _sa;
            }
            return ret;
        }

        /// <summary>
        /// Запрос начисленных бонусов по транзакции в копейках
        /// </summary>
        /// <param name="posObj">Объект POS</param>
        /// <returns>Сумма бонусов по последней транзакции в копейках</returns>
        public int GetPoints100_2 (System.Object posObj)
        {
            POSServ poss = (POSServ)posObj;
            lct.cmn.sOrganization = poss.OrgUnit;
            lct.cmn.sBusinessUnit = poss.BuisnessUnit;
            lct.cmn.sPOS = poss.POS;
            for (int i = 0; i < saleArray.Length; i++)
                if (saleArray[i].PosServ.POS == poss.POS & saleArray[i].PosServ.BuisnessUnit == poss.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction = saleArray[i].Transaction;
                }
            return GetPoints100();
        }

        /// <summary>
        /// Расчет максимально допустимой суммы скидки оплаты покупки бонусами на товары из корзины
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="sChequeNumber">Номер чека</param>
        /// <param name="oaiItems">Товары из таблицы корзины</param>
        /// <param name="posObj">Объект POS</param>
        /// <returns>Допустимая сумма скидки оплаты покупки в копейках</returns>
        public int GetMaxDiscountItems100_2(
            string sCardNumber,
            string sChequeNumber,
            System.Object oaiItems,
            System.Object posObj)
        {
            POSServ poss = (POSServ)posObj;
            lct.cmn.sOrganization = poss.OrgUnit;
            lct.cmn.sBusinessUnit = poss.BuisnessUnit;
            lct.cmn.sPOS = poss.POS;
            ArrayItems ai = (ArrayItems)oaiItems;
            // GetMaxDiscountItems100 rescales each Item, so items given to this method must be
            // filled in kopecks and thousandths.
            int ret = GetMaxDiscountItems100(
                sCardNumber, 
                sChequeNumber, 
                ai);
            bool bNew = true;
            for (int i = 0; i < saleArray.Length; i++)
                if (saleArray[i].PosServ.POS == poss.POS & saleArray[i].PosServ.BuisnessUnit == poss.BuisnessUnit)
                { // если есть такая касса
                    bNew = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            if (bNew)
            {//если такой кассы нет
                SaleArray[] _sa = new SylaRia.SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(_sa, 0);
                _sa[_sa.Length - 1] = new SylaRia.SaleArray();
                _sa[_sa.Length - 1].PosServ = poss;
                _sa[_sa.Length - 1].Sale = lct.Sale;
                _sa[_sa.Length - 1].Transaction = lct.Transaction;
                saleArray = _sa;
            }
            return ret;
        }

        /// <summary>
        /// Оформление возврата
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="sReturnNumber">Номер вовзрата</param>
        /// <param name="dReturnSum">Сумма возврата в копейках</param>
        /// <param name="sPurchaseNumber">Номер покупки</param>
        /// <param name="sPurchaseDate">Дата покупки</param>
        /// <param name="posObj">Объект POS</param>
        /// <returns>Возврат списанных с процессинга бонусов в копейках</returns>
        public int GoodsReturn100_2(
            string sCardNumber,
            string sReturnNumber,
            int dReturnSum,
            string sPurchaseNumber,
            string sPurchaseDate,
            System.Object posObj)
        {
            POSServ poss = (POSServ)posObj;
            lct.cmn.sOrganization = poss.OrgUnit;
            lct.cmn.sBusinessUnit = poss.BuisnessUnit;
            lct.cmn.sPOS = poss.POS;
            int ret = GoodsReturn100(
                sCardNumber,
                sReturnNumber,
                dReturnSum,
                sPurchaseNumber,
                sPurchaseDate);
            bool bNew = true;
            for (int i = 0; i < saleArray.Length; i++)
                if (saleArray[i].PosServ.POS == poss.POS & saleArray[i].PosServ.BuisnessUnit == poss.BuisnessUnit)
                {//если есть такая касса
                    bNew = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            if (bNew)
            {//если такой кассы нет
                SaleArray[] _sa = new SylaRia.SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(_sa, 0);
                _sa[_sa.Length - 1] = new SylaRia.SaleArray();
                _sa[_sa.Length - 1].PosServ = poss;
                _sa[_sa.Length - 1].Sale = lct.Sale;
                _sa[_sa.Length - 1].Transaction = lct.Transaction;
                saleArray = _sa;
            }
            return ret;
        }

        /// <summary>
        /// Оформление возврата с указанием товара в копейках
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="sReturnNumber">Номер возврата</param>
        /// <param name="sPurchaseNumber">Номер покупки </param>
        /// <param name="sPurchaseDate">Дата покупки</param>
        /// <param name="oaiItems">Товары из таблицы корзины</param>
        /// <param name="posObj">Объект POS</param>
        /// <returns>Сумма возвращенных бонусов в копейках</returns>
        public int GoodsReturnItems100_2(
            string sCardNumber,
            string sReturnNumber,
            string sPurchaseNumber,
            string sPurchaseDate,
            System.Object oaiItems,
            System.Object posObj)
        {
            POSServ poss = (POSServ)posObj;
            lct.cmn.sOrganization = poss.OrgUnit;
            lct.cmn.sBusinessUnit = poss.BuisnessUnit;
            lct.cmn.sPOS = poss.POS;
            ArrayItems ai = (ArrayItems)oaiItems;
            int ret = GoodsReturnItems100(
                sCardNumber,
                sReturnNumber,
                sPurchaseNumber,
                sPurchaseDate,
                ai);
            bool bNew = true;
            for (int i = 0; i < saleArray.Length; i++)
                if (saleArray[i].PosServ.POS == poss.POS & saleArray[i].PosServ.BuisnessUnit == poss.BuisnessUnit)
                { // если есть такая касса
                    bNew = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            if (bNew)
            {//если такой кассы нет
                SaleArray[] _sa = new SylaRia.SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(_sa, 0);
                _sa[_sa.Length - 1] = new SylaRia.SaleArray();
                _sa[_sa.Length - 1].PosServ = poss;
                _sa[_sa.Length - 1].Sale = lct.Sale;
                _sa[_sa.Length - 1].Transaction = lct.Transaction;
                saleArray = _sa;
            }
            return ret;
        }

        /// <summary>
        /// Расчет максимально допустимой суммы скидки оплаты покупки бонусами
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="sChequeNumber">Номер чека (если NULL, то расчет без создания транзакции)</param>
        /// <param name="dChequeSum">Сумма чека</param>
        /// <param name="sItemsString">Строка товаров из add.items</param>
        /// <returns></returns>
        public decimal GetMaxDiscountEx(
            string sCardNumber,
            string sChequeNumber,
            decimal dChequeSum,
            string sItemsString)
        {
            return ChequeEx(
                sCardNumber,
                sChequeNumber,
                dChequeSum,
                "get",
                sItemsString);
        }

        /// <summary>
        /// Расчет с учетом списка товаров
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="sChequeNumber">Номер чека (если NULL, то расчет без создания транзакции)</param>
        /// <param name="itItems">Список товаров</param>
        /// <returns></returns>
        public decimal GetMaxDiscountItemsExt(
            string sCardNumber,
            string sChequeNumber,
            Item[] itItems)
        {
            return ChequeItems(
                sCardNumber,
                sChequeNumber,
                "get",
                itItems);
        }

        /// <summary>
        /// Отмена текущей транзакции в процессинге
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="sTransaction">Код транзакции</param>
        /// <returns>Идентификатор транзакции</returns>
        public int CancelTransaction(
            string sCardNumber,
            string sTransaction)
        {
            return lct.Cancel(sCardNumber, sTransaction);
        }

        /// <summary>
        /// Формирование номера карты с контрольным числом 
        /// </summary>
        /// <param name="sCard">Номер карты</param>
        /// <returns></returns>
 	    internal string GenCardNumber(string sCard)
        {
            // The number is padded to nine digits and prefixed with 255, giving twelve digits. For
            // example, "123" becomes "255000000123".
            while (sCard.Length < 9)
                sCard = "0" + sCard;
            // Input longer than nine digits pushes its tail past index 11, and the loops below
            // drop those digits.
            sCard = "255" + sCard;
            int[] iCard = new int[13];
            try
            {
                // A non-digit in the first twelve positions makes Convert.ToInt16 throw, and the
                // method returns an empty string.
                for (int i = 0; i < 12; i++)
                    iCard[i] = Convert.ToInt16(sCard.Substring(i, 1));
            }
            catch
            {
                return "";
            }
            // Digits at even positions weigh 1 and digits at odd positions weigh 3. For
            // "255000000123": 2+5+0+0+0+2 = 9 and (5+0+0+0+1+3)*3 = 27, so the sum is 36.
            int iSum = iCard[0] + iCard[2] + iCard[4] + iCard[6] + iCard[8] + iCard[10]
                + (iCard[1] + iCard[3] + iCard[5] + iCard[7] + iCard[9] + iCard[11]) * 3;
            // The check digit lifts the sum to the next multiple of ten: 40 - 36 = 4, giving
            // "2550000001234". A sum that is already a multiple of ten gives 0, so the result
            // always has 13 digits.
            int iCrc = (int)(Math.Ceiling((decimal)iSum / 10) * 10) - iSum;
            // The number is rebuilt from the parsed digits, so only the first twelve characters
            // survive.
            sCard = "";
            for (int i = 0; i < 12; i++)
                sCard += iCard[i].ToString();
            sCard += iCrc.ToString();
            return sCard;
        }

        /// <summary>
        /// Создание объекта товара
        /// </summary>
        /// <returns></returns>
        public Item CreateItem()
        { 
            return new Item();
        }

        /// <summary>
        /// Создание массива товаров
        /// </summary>
        /// <returns></returns>
        public ArrayItems CreateArrayItems()
        { 
            return new ArrayItems();
        }

        /// <summary>
        /// Расчет максимально допустимой суммы скидки оплаты покупки бонусами
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="sChequeNumber">Номер чека (если NULL, то расчет без создания транзакции)</param>
        /// <param name="oaiItems">Товары из таблицы корзины</param>
        /// <returns></returns>
        public int GetMaxDiscountItems100(
            string sCardNumber,
            string sChequeNumber,
            object oaiItems)
        {
            ArrayItems ai = (ArrayItems) oaiItems;
            Item[] itItems = new Item[ai.GetCount()];
            for (int i = 0; i < ai.GetCount(); i++)
            {
                itItems[i] = ai.GetItemAt(i);
                // Incoming prices, sums and minimum payments are in kopecks and quantities in
                // thousandths, so they are scaled before the request.
                itItems[i].Price = (itItems[i].Price / 100);
                itItems[i].Quantity = (itItems[i].Quantity/1000);
                // A zero Summ is recomputed from the price and quantity already scaled, so it is
                // already in rubles and is not divided again.
                if (itItems[i].Summ == 0)
                    itItems[i].Summ = itItems[i].Price * itItems[i].Quantity;
                else
                    itItems[i].Summ = itItems[i].Summ / 100;
                itItems[i].MinPayment = (itItems[i].MinPayment/100);
            }
            decimal dReturn = ChequeItems(
                sCardNumber,
                sChequeNumber,
                "get",
                itItems);
            // Non-negative results are rubles scaled to kopecks, while negative results are
            // returned unscaled. Convert.ToInt32 rounds half to even, so 12.345 becomes 1234.5 and
            // then 1234.
            if (dReturn >= 0)
                return Convert.ToInt32(dReturn * 100);
            else
                return Convert.ToInt32(dReturn);
        }

        /// <summary>
        /// Расчет максимально допустимой суммы скидки оплаты покупки бонусами
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="sChequeNumber">Номер чека (если NULL, то расчет без создания транзакции)</param>
        /// <param name="oaiItems">Товары из таблицы корзины</param>
        /// <returns></returns>
        public decimal GetMaxDiscountItems(
            string sCardNumber,
            string sChequeNumber,
            object oaiItems)
        {
            ArrayItems ai = (ArrayItems)oaiItems;
            Item[] itItems = new Item[ai.GetCount()];
            for (int i = 0; i < ai.GetCount(); i++)
            {
                itItems[i] = ai.GetItemAt(i);
            }
            return ChequeItems(
                sCardNumber,
                sChequeNumber,
                "get",
                itItems);
        }

        /// <summary>
        /// Метод для получения сообщения процессинга о бонусах или ошибках
        /// </summary>
        /// <returns></returns>
        public string GetMessage()
        {
            return lct.GetMessage();
        }

        /// <summary>
        /// Запрос начисленных бонусов по транзакции
        /// </summary>
        /// <returns>Сумма бонусов по последней транзакции</returns>
        public decimal GetPoints()
        {
            return lct.GetPoints();
        }

        /// <summary>
        /// Запрос бонусов по возврату
        /// </summary>
        /// <returns></returns>
        public decimal GetPointsRet()
        {
            return lct.GetPointsRet();
        }
        /// <summary>
        /// Запрос начисленных бонусов по транзакции в копейках
        /// </summary>
        /// <returns>Сумма бонусов по последней транзакции в копейках</returns>
        public int GetPoints100()
        {
            decimal dReturn = lct.GetPoints();
            if (dReturn >= 0)
                return Convert.ToInt32(dReturn * 100);
            else
                return Convert.ToInt32(dReturn);
        }

        /// <summary>
        /// Запрос на печать сгенерированного процессингом текста
        /// </summary>
        /// <returns>Текст для печати, сгенерированный процессингом</returns>
        public string GetPrint()
        {
            return lct.GetPrint();
        }

        /// <summary>
        /// Запрос на сбор информации о товарах для печати
        /// </summary>
        /// <returns></returns>
        public string GetPrintItems()
        {
            return lct.GetPrintItems();
        }

        /// <summary>
        /// Запрос версии объектной части SylaRia
        /// </summary>
        /// <returns>Версия библиотеки объекта</returns>
        public string GetVersion()
        {
            return new Version().sVersion;
        }

        /// <summary>
        /// Проверка произошло ли обновление с момента создания объекта SylaRia
        /// </summary>
        /// <returns>true если произошло обновление с момента создания объекта SylaRia</returns>
        public bool IsUpdated()
        {
            return bUpdated;
        }

        /// <summary>
        /// Информация о количестве запросов в очереди к процессингу
        /// </summary>
        /// <returns>Количество запросов в очереди к процессингу</returns>
        public int Queue()
        {
            // This counts requests waiting in the queue instance, not in lct.
            return lctQueue.queue.Length;
        }

        /// <summary>
        /// Метод для получения транзакции для печати
        /// </summary>
        /// <returns></returns>
        public string GetTransactionID()
        {
            return lct.GetTransactionID();
        }

        /// <summary>
        /// Запрос объекта структуры транзакции
        /// </summary>
        /// <returns>Объект структуры транзакции</returns>
        public Transaction GetTransaction()
        {
            return lct.GetTransaction();
        }

        /// <summary>
        /// Оформление возврата
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="sReturnNumber">Номер вовзрата</param>
        /// <param name="dReturnSum">Сумма возврата</param>
        /// <param name="sPurchaseNumber">Номер покупки</param>
        /// <param name="dtPurchaseDate">Дата покупки</param>
        /// <returns>Возврат бонусов после отмены покупки со списанием бонусов</returns>
        public decimal GoodsReturn(
            string sCardNumber,
            string sReturnNumber,
            decimal dReturnSum,
            string sPurchaseNumber,
            DateTime dtPurchaseDate)
        {
            return lct.GoodsReturn(
                sCardNumber,
                sReturnNumber,
                dReturnSum,
                sPurchaseNumber,
                dtPurchaseDate);
        }

        /// <summary>
        /// Оформление возврата с указанием товара
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="sReturnNumber">Номер возврата</param>
        /// <param name="sPurchaseNumber">Номер покупки</param>
        /// <param name="dtPurchaseDate">Дата покупки</param>
        /// <param name="itItems">Список товаров</param>
        /// <returns></returns>
        public decimal GoodsReturnItemsExt(
            string sCardNumber,
            string sReturnNumber,
            string sPurchaseNumber,
            DateTime dtPurchaseDate,
            Item[] itItems)
        {
            return lct.GoodsReturnItems(
                sCardNumber,
                sReturnNumber,
                sPurchaseNumber,
                dtPurchaseDate,
                itItems);
        }

        /// <summary>
        /// Оформление возврата с указанием товара
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="sReturnNumber">Номер возврата</param>
        /// <param name="sPurchaseNumber">Номер покупки </param>
        /// <param name="dtPurchaseDate">Дата покупки</param>
        /// <param name="oaiItems">Товары из таблицы корзины</param>
        /// <returns></returns>
        public decimal GoodsReturnItems(
            string sCardNumber,
            string sReturnNumber,
            string sPurchaseNumber,
            DateTime dtPurchaseDate,
            object oaiItems)
        {
            ArrayItems ai = (ArrayItems)oaiItems;
            Item[] itItems = new Item[ai.GetCount()];
            for (int i = 0; i < ai.GetCount(); i++)
            {
                itItems[i] = ai.GetItemAt(i);
            }
            return lct.GoodsReturnItems(
                sCardNumber,
                sReturnNumber,
                sPurchaseNumber,
                dtPurchaseDate,
                itItems);
        }

        /// <summary>
        /// Оформление возврата в копейках
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="sReturnNumber">Номер вовзрата</param>
        /// <param name="iReturnSum">Сумма возврата в копейках</param>
        /// <param name="sPurchaseNumber">Номер покупки</param>
        /// <param name="sPurchaseDate">Дата покупки</param>
        /// <returns>Возврат списанных с процессинга бонусов в копейках</returns>
        public int GoodsReturn100(
            string sCardNumber,
            string sReturnNumber,
            int iReturnSum,
            string sPurchaseNumber,
            string sPurchaseDate)
        {
            DateTime dtDate = lct.Str2DateTime(sPurchaseDate);
            // The m suffix makes this decimal division, so 12345 kopecks become 123.45. Integer
            // division would give 123 and drop the kopecks.
            decimal dReturn = GoodsReturn(
                sCardNumber,
                sReturnNumber,
                iReturnSum / 100m,
                sPurchaseNumber,
                dtDate);
            if (dReturn >= 0)
                return Convert.ToInt32(dReturn * 100);
            else
                return Convert.ToInt32(dReturn);
        }

        /// <summary>
        /// Оформление возврата с указанием товара в копейках
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="sReturnNumber">Номер возврата</param>
        /// <param name="sPurchaseNumber">Номер покупки </param>
        /// <param name="sPurchaseDate">Дата покупки</param>
        /// <param name="oaiItems">Товары из таблицы корзины</param>
        /// <returns></returns>
        public int GoodsReturnItems100(
            string sCardNumber,
            string sReturnNumber,
            string sPurchaseNumber,
            string sPurchaseDate,
            object oaiItems)
        {
            ArrayItems ai = (ArrayItems)oaiItems;
            Item[] itItems = new Item[ai.GetCount()];
            for (int i = 0; i < ai.GetCount(); i++)
            {
                itItems[i] = ai.GetItemAt(i);
                itItems[i].Price = (itItems[i].Price / 100);
                itItems[i].Quantity = (itItems[i].Quantity / 1000);
                if (itItems[i].Summ == 0)
                    itItems[i].Summ = itItems[i].Price * itItems[i].Quantity;
                else
                    itItems[i].Summ = itItems[i].Summ / 100;
                // Discount is cleared and SummDiscounted set to the full line sum. The return is
                // therefore computed on undiscounted amounts whatever the caller put there.
                itItems[i].Discount = 0;
                itItems[i].SummDiscounted = itItems[i].Summ;
            }
            DateTime dtDate = lct.Str2DateTime(sPurchaseDate);
            decimal dReturn = lct.GoodsReturnItems(
                sCardNumber,
                sReturnNumber,
                sPurchaseNumber,
                dtDate,
                itItems);
            if (dReturn >= 0)
                return Convert.ToInt32(dReturn * 100);
            else
                return Convert.ToInt32(dReturn);
        }

        /// <summary>
        /// Добавление нового товара в список товаров для расчета лимита скидки
        /// </summary>
        /// <param name="sArticle">Артикул товара</param>
        /// <param name="iPrice">Цена товара в копейках</param>
        /// <param name="iQuantity">Количество товара в копейках</param>
        /// <returns></returns>
        public int AddItem100(string sArticle, decimal iPrice, decimal iQuantity)
        {
            return lct.AddItem(
                sArticle,
                iPrice,
                iQuantity);
        }

        /// <summary>
        /// Добавление в список товаров строки из файла add.items
        /// </summary>
        /// <param name="sItemsString">Строка товаров из add.items</param>
        /// <returns></returns>
        public int AddItemsString(string sItemsString)
        {
            return lct.AddItemsString(
                sItemsString);
        }

        /// <summary>
        /// Получить строку товаров для записи в add.items
        /// </summary>
        /// <returns></returns>
        public string GetItems()
        {
            return lct.GetItems();
        }

        /// <summary>
        /// Расчет максимально допустимой суммы скидки оплаты покупки бонусами в копейках
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="sPurchaseNumber">Номер чека (если NULL, то расчет без создания транзакции)</param>
        /// <param name="iPurchaseSum">Сумма чека в копейках</param>
        /// <returns>Допустимая сумма скидки в копейках</returns>
        public int GetMaxDiscount100(
            string sCardNumber,
            string sPurchaseNumber,
            int iPurchaseSum)
        {
            lct.WriteLog("Before GetMaxDiscount100");
            // The kopeck sum is divided by 100m, so 150050 becomes 1500.50. The result is scaled
            // back only when it is not negative.
            decimal dReturn = GetMaxDiscount(
                sCardNumber,
                sPurchaseNumber,
                iPurchaseSum / 100m);
            if (dReturn >= 0)
                return Convert.ToInt32(dReturn * 100);
            else
                return Convert.ToInt32(dReturn);
        }

        /// <summary>
        /// Расчет максимально допустимой суммы скидки оплаты покупки бонусами в копейках
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <param name="sPurchaseNumber">Номер чека (если NULL, то расчет без создания транзакции)</param>
        /// <param name="iPurchaseSum">Сумма чека в копейках</param>
        /// <param name="sItemsString">Строка товаров из add.items</param>
        /// <returns>Допустимая сумма скидки в копейках</returns>
        public int GetMaxDiscountEx100(
            string sCardNumber,
            string sPurchaseNumber,
            int iPurchaseSum,
            string sItemsString)
        {
            decimal dReturn = GetMaxDiscountEx(
                sCardNumber,
                sPurchaseNumber,
                iPurchaseSum / 100m,
                sItemsString);
            if (dReturn >= 0)
                return Convert.ToInt32(dReturn * 100);
            else
                return Convert.ToInt32(dReturn);
        }

        /// <summary>
        /// Расчет доступной суммы скидки оплаты покупки бонусами по текущей транзакции в копейках
        /// </summary>
        /// <param name="iDiscountSum">Предложенная сумма скидки оплаты покупки в копейках</param>
        /// <returns>Допустимая сумма скидки оплаты покупки</returns>
        public int Cheque100(int iDiscountSum)
        {
            lct.WriteLog("BEFORE CHEQUE");
            // Same kopeck-to-ruble conversion as above, so 5000 becomes 50.00.
            decimal dReturn = Cheque(iDiscountSum / 100m);
            lct.WriteLog("ARTER CHEQUE");
            if (dReturn >= 0)
                return Convert.ToInt32(dReturn * 100);
            else
                return Convert.ToInt32(dReturn);
        }

        /// <summary>
        /// Определение текущего баланса карты в копейках
        /// </summary>
        /// <param name="sCardNumber">Номер карты</param>
        /// <returns>Баланс карты ("0", если ошибка или карта не зарегистрирована)</returns>
        public int GetBalance100(string sCardNumber)
        {
            decimal dReturn = GetBalance(sCardNumber);
            if (dReturn >= 0)
                return Convert.ToInt32(dReturn * 100);
            else
                return Convert.ToInt32(dReturn);
        }

        /// <summary>
        /// Шифровка/дешифровка номера карты
        /// </summary>
        /// <param name="str">Строка номера карты</param>
        /// <returns>Зашифрованная/дешифрованная строка номера карты</returns>
        internal string Crypt(string str)
        {
            // XOR with a fixed value is its own inverse, so Crypt(Crypt(s)) equals s and one
            // method both encodes and decodes. Each char is changed on its own, so the length is
            // preserved.
            char[] cchars = str.ToCharArray();
            for (int i = 0; i < str.Length; i++)
                cchars[i] = (char)(cchars[i] ^ 97);
            return new string(cchars);
        }

        /// <summary>
        /// Инциализация SylaRia
        /// </summary>
        private void SylaRiaStart(string sTermVersion)
        {
            // Создаем экземпляр Common для работы с процессингом
            cmn = new Common();
            // Paths are fixed here from sWorkDir as it is at this moment. A later SetWorkDir
            // changes only sIniFile and does not move the Update directories or Common's work
            // directory.
            cmn.sWorkDir = sWorkDir;
            // Каталог для обновления (относительно sWorkDir)
            sUpdateDir = sWorkDir + "Update";
            // Каталог для файлов обновления (относительно sUpdateDir)
            sNewDir = sWorkDir + "Update\\New";
            // Экземпляр класса работы с процессингом
            lct = new SylaRiaThread(cmn);
            // This must be set before Ini and IniLog, which log it, and before the queue thread
            // starts. Update decides from it whether to check the terminal and help modules.
            cmn.ver.sTermVersion = sTermVersion;
            // Ini runs before IniLog, so the start log records a freshly created or extended
            // sylaria.ini with its defaults included.
            Ini();
            IniLog();
            // Экземпляр класса работы с процессингом для очереди
            lctQueue = new SylaRiaThread(cmn);
            // The queue instance is given its own log file name, distinct from lct's.
            lctQueue.sLogFile = "loyconq.log";
            // Update and the queue run on this thread, so the constructor or Init returns without
            // waiting for the network. As a background thread it does not keep the host process
            // alive.
            trd = new Thread(QueueStart);
            // Устанавливаем для потока очереди признак фонового процесса
            trd.IsBackground = true;
            // Запуск отдельного потока для очереди (периодическая отправка данных о транзакциях)
            trd.Start();
        }

        /// <summary>
        /// Очередь запросов к процессингу
        /// </summary>
        private void QueueStart()
        {
            // Таймер обновления в часах, заданных в sylaria.ini
            tmrUpdate = new System.Timers.Timer();
            tmrUpdate.Elapsed += new ElapsedEventHandler(tmrUpdate_Tick);
            // Часы перекладываем в миллисекунды
            tmrUpdate.Interval = (int)(cmn.dUpdateHours * 60 * 60 * 1000);
            // The first Update runs on this thread before the queue timer exists, so the first
            // queue send waits until the first update check finishes.
            tmrUpdate.Enabled = true;
            // Первый запуск сразу
            Update();
            // Таймер для очереди в минутах, заданных в sylaria.ini
            tmrQueue = new System.Timers.Timer();
            // Elapsed fires on thread-pool threads, so queue ticks can run alongside each other
            // and alongside the first SendQueue call below.
            tmrQueue.Elapsed += new ElapsedEventHandler(tmrQueue_Tick);
            // Minutes are converted to milliseconds, so 1 minute is 60,000 ms. The same
            // positive-value and int-range limits apply as for the update timer.
            tmrQueue.Interval = (int)(cmn.dQueueMinuts * 60 * 1000);
            tmrQueue.Enabled = true;
            // Первый запуск сразу
            lctQueue.SendQueue();
        }

        /// <summary>
        /// Таймер запуска обновления
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tmrUpdate_Tick(Object sender, EventArgs e)
        {
            // A tick that arrives while an update is still running returns at once through
            // bUpdateProcess.
            Update();
        }

        /// <summary>
        /// Таймер запуска очереди
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tmrQueue_Tick(Object sender, EventArgs e)
        {
            lctQueue.SendQueue();
        }

        /// <summary>
        /// Чтение файла sylaria.ini, если файл отсутствует - создает его
        /// </summary>
        private void Ini()
        {
            // Параметры работы SylaRia
            cmn.sURL = "http://203.0.113.10:8083/Loyalty/POSProcessing/POSProcessing.asmx";
            // These are built-in defaults. ReadIni must run before the first GetAddParameter
            // below; otherwise every key would look missing and be written back with its default,
            // replacing the stored value.
            cmn.iTimeout = 20;
            cmn.sDomain = "BANKDOM";
            cmn.sUser = "PosUser";
            cmn.sPassword = "<password>";
            cmn.sOrgName = "CBO";
            cmn.sFTP = "ftp://203.0.113.20";
            cmn.sFTPUser = "BANKDOM";
            cmn.sFTPPassword = "<ftp-password>";
            cmn.dMinSumm = 1;
            cmn.dMinPercent = 1;
            cmn.bRound = true;
            cmn.dQueueMinuts = 1;
            cmn.dUpdateHours = 1;
            cmn.bUseProxy = false;
            cmn.dOffPercent = 5;
            // Читаем из файла параметры работы
            ReadIni();
            // URL процессинга
            cmn.sURL = GetAddParameter(
                "URL процессинга",
                cmn.sURL);
            // Время ожидания ответа процессинга, сек.
            cmn.iTimeout = GetAddParameter(
                "Время ожидания ответа процессинга, сек.",
                cmn.iTimeout);
            // Домен пользователя на процессинге
            cmn.sDomain = GetAddParameter(
                "Домен пользователя на процессинге",
                cmn.sDomain);
            // Имя пользователя на процессинге
            cmn.sUser = GetAddParameter(
                "Имя пользователя на процессинге",
                cmn.sUser);
            // Пароль пользователя на процессинге
            cmn.sPassword = GetAddParameter(
                "Пароль пользователя на процессинге",
                cmn.sPassword);
            // Идентификатор программы лояльности
            cmn.sOrgName = GetAddParameter(
                "Идентификатор программы лояльности",
                cmn.sOrgName);
            // Идентификатор юридического лица Партнера
            cmn.sOrganization = GetAddParameter(
                "Идентификатор юридического лица Партнера",
                cmn.sOrganization);
            // Идентификатор торговой точки Партнера
            cmn.sBusinessUnit = GetAddParameter(
                "Идентификатор торговой точки Партнера",
                cmn.sBusinessUnit);
            // Идентификатор кассы Партнера
            cmn.sPOS = GetAddParameter(
                "Идентификатор кассы Партнера",
                cmn.sPOS);
            // Адрес FTP для автообновления
            cmn.sFTP = GetAddParameter(
                "Адрес FTP для автообновления и передачи логов",
                cmn.sFTP);
            // Имя пользователя FTP
            cmn.sFTPUser = GetAddParameter(
                "Имя пользователя FTP",
                cmn.sFTPUser);
            // Пароль пользователя FTP
            cmn.sFTPPassword = GetAddParameter(
                "Пароль пользователя FTP",
                cmn.sFTPPassword);
            // Минимальная сумма оплаты покупки
            cmn.dMinSumm = GetAddParameter(
                "Минимальная сумма оплаты покупки, руб.",
                cmn.dMinSumm);
            // Минимальный процент оплаты покупки
            cmn.dMinPercent = GetAddParameter(
                "Минимальный процент оплаты покупки",
                cmn.dMinPercent);
            // Округлять минимальную сумму оплаты покупки
            cmn.bRound = GetAddParameter(
                "Округлять минимальную сумму оплаты покупки",
                cmn.bRound);
            // Период отправки сохраненных операций на процессинг в минутах
            cmn.dQueueMinuts = GetAddParameter(
                "Период отправки сохраненных операций на процессинг, мин.",
                cmn.dQueueMinuts);
            // Период обновления в часах
            cmn.dUpdateHours = GetAddParameter(
                "Период запроса на обновление программы, час.",
                cmn.dUpdateHours);
            // Задержка перезаписи файла для обновления сек.
            GetAddParameter(
                "Задержка перезаписи файла на его освобождение, сек.",
                1);
            // Через какое время повторить попытку перезаписи файла при обновлении, сек.
            GetAddParameter(
                "Период попытки перезаписи файла при обновлении, сек.",
                10);
            // Период ожидания освобождения файла для обновления, час.
            GetAddParameter(
                "Время ожидания освобождения файла для обновления, час.",
                24);
            // Ширина чека
            cmn.iSlipWidth = GetAddParameter(
                "Ширина чека, мм",
                cmn.iSlipWidth);
            // Название магазина для вывода в чеке
            cmn.sPOSName = GetAddParameter(
                "Наименование торговой точки для чека",
                cmn.sPOSName);
            // Адрес магазина для вывода в чеке
            cmn.sPOSAddress = GetAddParameter(
                "Адрес торговой точки для чека",
                cmn.sPOSAddress);
            // Нужно ли печатать в чеке сообщение
            cmn.bPrintMessage = GetAddParameter(
                "Печатать в чеке экранное сообщение",
                cmn.bPrintMessage);
            // Процент начисления бонусов при падении линк
            cmn.dOffPercent = GetAddParameter(
                "Процент начисления в offline",
                cmn.dOffPercent);
            // Используется ли прокси
            cmn.bUseProxy = GetAddParameter(
                "Использовать прокси",
                cmn.bUseProxy);
            // Proxy settings, including the extra FTP folder used by Download, are read and added
            // to the file only while proxy use is on. Otherwise these fields keep their initial
            // values from Common.
            if (cmn.bUseProxy)
            {
                cmn.sHttpProxy = GetAddParameter(
                    "Адрес прокси сервера",
                    cmn.sHttpProxy);
                cmn.iHttpPort = GetAddParameter(
                    "Порт прокси сервера",
                    cmn.iHttpPort);
                cmn.sProxyUser = GetAddParameter(
                    "Пользователь прокси сервера",
                    cmn.sProxyUser);
                cmn.sProxyPassword = GetAddParameter(
                    "Пароль прокси сервера",
                    cmn.sProxyPassword);
                cmn.sProxyDomain = GetAddParameter(
                    "Домен прокси сервера",
                    cmn.sProxyDomain);
                cmn.sBankFolder = GetAddParameter(
                    "Дополнительная папка",
                    cmn.sBankFolder);
            }
            
            // округлять мин. сумму от скидки
            if (cmn.bRound)
                cmn.dMinSumm = Math.Ceiling(cmn.dMinSumm);
            else
                cmn.dMinSumm = Math.Round(cmn.dMinSumm, 2);
        }

        /// <summary>
        /// Чтение ini-файла
        /// </summary>
        private void ReadIni()
        {
            // A missing file leaves the parameter list empty, and the GetAddParameter calls in Ini
            // then create the file with defaults.
            if (!File.Exists(sIniFile))
                return;
            TextReader tr = new StreamReader(this.sIniFile);
            while (true)
            {
                string sLine = tr.ReadLine();
                if (sLine == null) break;
                // Each line is split on the first '=', so values may contain '='. For example, "a
                // = b=c" gives name "a" and value "b=c". Lines without '=' are skipped here but
                // kept when SetParameter rewrites the file.
                int i = sLine.IndexOf("=", 0);
                if (i > -1)
                {
                    // Чтение имени и значения параметра
                    string sName = sLine.Substring(0, i).Trim();
                    string sValue = sLine.Substring(i + 1,
                        sLine.Length - i - 1).Trim();
                    // Добавление параметра в массив параметров
                    Parameter[] p = new Parameter[cmn.param.Length + 1];
                    // Each line grows the array by one. A key repeated in the file is kept twice,
                    // and lookups return the first occurrence.
                    cmn.param.CopyTo(p, 0);
                    cmn.param = p;
                    cmn.param[cmn.param.Length - 1].sName = sName;
                    cmn.param[cmn.param.Length - 1].sValue = sValue;
                }
            }
            tr.Close();
        }
        /// <summary>
        /// Определение наличия параметра
        /// </summary>
        /// <param name="sName">Имя параметра</param>
        /// <returns></returns>
        internal bool ExistsParameter(string sName)
        {
            // Names compare exactly and case-sensitively, after the trimming done in ReadIni.
            for (int i = 0; i < cmn.param.Length; i++)
                if (cmn.param[i].sName == sName)
                    return true;
            return false;
        }

        /// <summary>
        /// Добавление параметра в массив параметров, если он там отсутствует
        /// </summary>
        /// <param name="sName">Имя добавляемого параметра</param>
        internal void AddParameter(string sName)
        {
            if (!ExistsParameter(sName))
                SetParameter(sName, "");
        }

        /// <summary>
        /// Определение значения параметра с именем sName
        /// </summary>
        /// <param name="sName">Имя параметра</param>
        /// <returns>Значение параметра с именем sName. Пустая строка, если параметр не найден</returns>
        public string GetParameter(string sName)
        {
            for (int i = 0; i < cmn.param.Length; i++)
                if (cmn.param[i].sName == sName)
                    return cmn.param[i].sValue;
            // A missing name and a name with an empty value both give an empty string.
            // ExistsParameter tells the two apart.
            return "";
        }
        /// <summary>
        /// Определение значения параметра с именем sName
        /// </summary>
        /// <param name="sName">Имя параметра</param>
        /// <returns>Значение типа int</returns>
        internal int GetIntParameter(string sName)
        {
            return lct.Str2Int(GetParameter(sName));
        }

        /// <summary>
        /// Определение значения параметра с именем sName
        /// </summary>
        /// <param name="sName">Имя параметра</param>
        /// <returns>Значение типа decimal</returns>
        internal decimal GetDecimalParameter(string sName)
        {
            return lct.Str2Decimal(GetParameter(sName));
        }

        /// <summary>
        /// Определение значения параметра с именем sName
        /// </summary>
        /// <param name="sName">Имя параметра</param>
        /// <returns>Значение типа bool</returns>
        internal bool GetBoolParameter(string sName)
        {
            return lct.Str2Bool(GetParameter(sName));
        }

        /// <summary>
        /// Установка значения параметра типа string
        /// </summary>
        /// <param name="sName">Имя устанавливаемого параметра</param>
        /// <param name="sValue">Значение устанавливаемого параметра</param>
        internal void SetParameter(string sName, string sValue)
        {
            // Если файл не существует, сначала создаем его
            if (!File.Exists(sIniFile))
            {
                // Opening in append mode creates an empty file when none exists, so the reader
                // below always has a file to open.
                TextWriter tw = new StreamWriter(sIniFile, true);
                tw.Close();
            }
            bool bNameExists = false;
            bool bStringChanged = true;
            // Заменяем имя параметра в массиве параметров
            for (int i = 0; i < cmn.param.Length; i++)
                if (cmn.param[i].sName == sName)
                {
                    bNameExists = true;
                    // An unchanged value skips the file rewrite entirely.
                    if (cmn.param[i].sValue == sValue)
                        bStringChanged = false;
                    else
                        cmn.param[i].sValue = sValue;
                }
            // Добавляем параметр в массив параметров, если он там отсутствует
            if (!bNameExists)
            {
                Parameter[] p = new Parameter[cmn.param.Length + 1];
                cmn.param.CopyTo(p, 0);
                cmn.param = p;
                cmn.param[cmn.param.Length - 1].sName = sName;
                cmn.param[cmn.param.Length - 1].sValue = sValue;
            }
            // Если заменяемая строка есть, то:
            if (bStringChanged)
            {
                // Файл не существует или параметр отсутствует, то создаем файл 
                // или дописываем строку с параметром
                string[] lines = { };
                // Считываем все строки из файла
                TextReader tr = new StreamReader(this.sIniFile);
                // The whole file is read into memory and written back. Comment lines and lines
                // without '=' keep their place and order.
                while (true)
                {
                    string line = tr.ReadLine();
                    if (line == null) break;
                    string[] s = new string[lines.Length + 1];
                    lines.CopyTo(s, 0);
                    lines = s;
                    lines[lines.Length - 1] = line;
                }
                tr.Close();
                // Заменяем параметр
                bNameExists = false;
                for (int i = 0; i < lines.Length; i++)
                {
                    int j = lines[i].IndexOf("=", 0);
                    if (j > -1)
                    {
                        string sLine = lines[i].Substring(0, j).Trim();
                        string sValueLine = lines[i].Substring(j + 1,
                            lines[i].Length - j - 1).Trim();
                        // Every line whose trimmed name matches is replaced and normalised to
                        // "name = value". Duplicates in the file therefore all take the new value.
                        if (sLine == sName)
                        {
                            bNameExists = true;
                            lines[i] = sName + " = " + sValue;
                        }
                    }
                }
                // Если параметра нет, то добавляем его в конец
                if (!bNameExists)
                {
                    // A key not found in the file is appended as the last line.
                    string[] s = new string[lines.Length + 1];
                    lines.CopyTo(s, 0);
                    lines = s;
                    lines[lines.Length - 1] = sName + " = " + sValue;
                }
                // Перезаписываем файл со всеми строками
                TextWriter tw = new StreamWriter(this.sIniFile);
                for (int i = 0; i < lines.Length; i++)
                    tw.WriteLine(lines[i]);
                tw.Close();
            }
        }

        /// <summary>
        /// Установка значения параметра типа int
        /// </summary>
        /// <param name="sName">Имя устанавливаемого параметра</param>
        /// <param name="iValue">Значение устанавливаемого параметра</param>
        internal void SetParameter(string sName, int iValue)
        {
            SetParameter(sName, Convert.ToString(iValue));
        }

        /// <summary>
        /// Установка значения параметра типа decimal
        /// </summary>
        /// <param name="sName">Имя устанавливаемого параметра</param>
        /// <param name="dValue">Значение устанавливаемого параметра</param>
        internal void SetParameter(string sName, decimal dValue)
        {
            // Convert.ToString writes the decimal in the current culture's format, and Str2Decimal
            // later reads it back from the file.
            SetParameter(sName, Convert.ToString(dValue));
        }

        /// <summary>
        /// Установка значения параметра типа bool
        /// </summary>
        /// <param name="sName">Имя устанавливаемого параметра</param>
        /// <param name="bValue">Значение устанавливаемого параметра</param>
        internal void SetParameter(string sName, bool bValue)
        {
            // The text must be in a form that Str2Bool accepts, because GetBoolParameter reads it
            // back through that method.
            SetParameter(sName, lct.Bool2Str(bValue));
        }

        /// <summary>
        /// Процедура выполняется в начале работы SylaRia
        /// </summary>
        private void IniLog()
        {
            bool bAdd = false;   // Нужна ли запись в лог об настройках
            // Читаем, когда лог был изменен последний раз
            if (File.Exists(lct.sLogFile))
            {
                // A log last written before today is moved to Log\<date>.log, named after the day
                // of its last write. File.Move throws IOException if that archive name already
                // exists.
                DateTime dt = File.GetLastWriteTime(lct.sLogFile);
                if (dt.Date < DateTime.Now.Date)
                {
                    // Лог создан вчера - перемещаем его в архив с именем за вчера
                    string sDir = sWorkDir + "Log";
                    if (!Directory.Exists(sDir))
                        Directory.CreateDirectory(sDir);
                    File.Move(lct.sLogFile, sDir + "\\" + lct.Date2Str(dt) + ".log");
                    // A fresh log always starts with the full settings block.
                    bAdd = true;
                }
            }
            else
                bAdd = true;
            // Читаем содержимое ini со всеми параметрами
            string sIni = "";
            if (File.Exists(sIniFile))
            {
                TextReader tr = new StreamReader(sIniFile);
                // Password values are masked before the settings text reaches the log.
                sIni = HideSecrets(tr.ReadToEnd());
                tr.Close();
            }
            // Пишем информацию о происходящем в начале работы SylaRia
            if (bAdd)
            {
                TextWriter twl = new StreamWriter(lct.sLogFile, true);
                twl.Write("Параметры настройки в " + sIniFile + ":" + 
                    lct.NextLine() + sIni + lct.NextNote());
                twl.Close();
            }
            else
            {
                // Сравниваем sylaria.ini и sylaria.log
                TextReader trLog = new StreamReader(sIniFile);
                // In an existing log, after skipping lct.iAddSpaces lines, each ini line is
                // compared with the log line at the same position. Ini lines are masked the same
                // way as when they were logged; otherwise every password line would differ and the
                // settings would be logged again on every start.
                TextReader trLog2 = new StreamReader(lct.sLogFile);
                // Пропускаем готовые строки в логе
                for (int i = 0; i < lct.iAddSpaces; i++)
                    trLog2.ReadLine();
                // Проверяем параметры
                bool bLog = false;
                while (true)
                {
                    string sSt = trLog2.ReadLine();
                    string sLo = HideSecret(trLog.ReadLine());
                    // Comparison stops when either file runs out.
                    if (sSt == null | sLo == null)
                        break;
                    if (sSt != sLo)
                    {
                        bLog = true;
                        break;
                    }
                }
                // Пишем отчет об изменении настроек SylaRia
                trLog.Close();
                trLog2.Close();
                if (bLog)
                {
                    lct.WriteLog("Параметры настройки в " + sIniFile + " изменены:" +
                        lct.NextLine() + sIni);
                }
            }
            // Пишем информацию о начале работы SylaRia
            string sMessage = lct.Now() + " Начало работы SylaRia в." + cmn.ver.sVersion;
            // Init passes no terminal version, so the start message then names the library version
            // only.
            if (cmn.ver.sTermVersion != null)
                sMessage += ", LoyTerm.exe в." + cmn.ver.sTermVersion;
            lct.WriteLog(sMessage);
        }

        /// <summary>
        /// Скрытие паролей в тексте настроек перед записью в лог
        /// </summary>
        /// <param name="sText">Текст настроек</param>
        /// <returns>Текст настроек со скрытыми паролями</returns>
        private string HideSecrets(string sText)
        {
            // Splitting on '\n' leaves any '\r' at the end of each piece. HideSecret keeps it, so
            // Join restores the original line endings.
            string[] lines = sText.Split('\n');
            for (int i = 0; i < lines.Length; i++)
                lines[i] = HideSecret(lines[i]);
            return string.Join("\n", lines);
        }

        /// <summary>
        /// Скрытие значения пароля в строке настроек
        /// </summary>
        /// <param name="sLine">Строка настроек</param>
        /// <returns>Строка настроек со скрытым паролем</returns>
        private string HideSecret(string sLine)
        {
            // A null passes through, so the comparison loop in IniLog still sees end of file.
            if (sLine == null)
                return null;
            int i = sLine.IndexOf("=", 0);
            // Only keys whose name contains "Пароль", in any case, are masked, and only the text
            // after the first '=' is replaced. For example, "Пароль прокси сервера = x" becomes
            // "Пароль прокси сервера = ***". Lines without '=' are returned unchanged.
            if (i < 0 || sLine.Substring(0, i).IndexOf("Пароль", StringComparison.OrdinalIgnoreCase) < 0)
                return sLine;
            string sEnd = sLine.EndsWith("\r") ? "\r" : "";
            return sLine.Substring(0, i + 1) + " ***" + sEnd;
        }

        /// <summary>
        /// Проверка наличия обновлений
        /// </summary>
        internal void Update()
        {
            // A call made while a previous one is still running is skipped. The flag is cleared at
            // the end in every case, because every exception inside the try is caught.
            if (bUpdateProcess)
                return;
            bUpdateProcess = true;
            try
            {
                // This NLST request only probes the server. A failure is logged and the checks
                // below still run, each one failing on its own download.
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(cmn.sFTP);
                if (cmn.bUseProxy)
                {
                    WebProxy proxy = new WebProxy(cmn.sHttpProxy, cmn.iHttpPort);
                    proxy.Credentials =
                        new NetworkCredential(cmn.sProxyUser, cmn.sProxyPassword, cmn.sProxyDomain);
                    request.Proxy = proxy;
                }
                request.Credentials = new NetworkCredential(cmn.sFTPUser, cmn.sFTPPassword);
                request.Method = "NLST";
                request.UsePassive = true;
                try
                {
                    request.GetResponse().Close();
                }
                catch
                {
                    lctQueue.WriteLog(lctQueue.Now() + " Ресурс обновления " + cmn.sFTP + " недоступен");
                }
                // Библиотека
                CheckUpdate(sDll, "dll");
                // Терминал и документация
                if (cmn.ver.sTermVersion != null)
                {
                    // The terminal and help modules are checked only when a terminal version was
                    // given at start.
                    CheckUpdate(sTerm, "exe");
                    CheckUpdate(sHelp, "docx");
                }
                // Процедура обновления
                CheckUpdate(sUpd, "exe");
                // The updater itself is checked last, so a new LoyUpd.exe is staged before the
                // decision to start it.
                string sUpdater = sUpd + ".exe";
                // The updater is started at most once per object, because bUpdaterStarted is never
                // cleared.
                if (!bUpdaterStarted)
                {
                    // Если есть свежий Loyupd.exe - заменяем его
                    if (File.Exists(sUpdateDir + "\\" + sUpdater))
                    {
                        try
                        {
                            // A staged LoyUpd.exe replaces the one in the current directory. If
                            // the copy fails, the exception is swallowed, the old updater is used,
                            // and the staged file stays for the next attempt, because Delete is
                            // skipped.
                            File.Copy(sUpdateDir + "\\" + sUpdater, sUpdater, true);
                            File.Delete(sUpdateDir + "\\" + sUpdater);
                        }
                        catch { }
                    }
                    // Запускаем Loyupd.exe если есть хоть какие-то обновления
                    if (File.Exists(sUpdater) &
                        (File.Exists(sUpdateDir + "\\" + sDll + ".dll") | 
                        File.Exists(sUpdateDir + "\\" + sTerm + ".exe") |
                        File.Exists(sUpdateDir + "\\" + sHelp + ".docx")))
                    {
                        // The updater starts only when it exists and at least one of the dll,
                        // terminal or help module is staged in the Update directory.
                        bUpdaterStarted = true;
                        System.Diagnostics.Process.Start(sUpdater);
                    }
                }
            }
            catch (Exception ex)
            {
                lctQueue.WriteLog(lctQueue.Now() + " Ошибка обновления: " + ex.Message);
            }
            bUpdateProcess = false;
        }

        /// <summary>
        /// Проверка версии файла документации
        /// </summary>
        /// <param name="sFile">Файл для проверки</param>
        /// <returns></returns>
        private string GetDocVersion(string sFile)
        {
            string sVersion = "0.0.0.0";
            if (File.Exists(sFile))
            {
                TextReader tr = new StreamReader(sFile);
                sVersion = tr.ReadLine();
                tr.Close();
                if (sVersion == string.Empty | sVersion == null)
                    sVersion = "0.0.0.0";
            }
            return sVersion;
        }

        /// <summary>
        /// Проверка обновления для модуля
        /// </summary>
        /// <param name="sUnit">Имя модуля</param>
        /// <param name="sExt">Расширение модуля</param>
        private void CheckUpdate(string sUnit, string sExt)
        {
            // Загрузить файл с версией нового выпуска sUnit.inf
            if (!Download(sUnit, "inf"))
                return;
            // Without decompression the .inf stays in the New directory. Only its first line is
            // read, as the published version.
            TextReader trNew = new StreamReader(sNewDir + "\\" + sUnit + ".inf");
            string sNewVer = trNew.ReadLine();
            trNew.Close();
            // Определение номеров версий
            string sTempFile = sUpdateDir + "\\" + sUnit + ".inf";
            string sOldVer = "";
            // Update\<unit>.inf records the version already staged. If it equals the published one
            // and the staged module is present, nothing is downloaded and bUpdated is set, because
            // a staged module means an update is waiting.
            if (File.Exists(sTempFile))
            {
                TextReader trCur = new StreamReader(sTempFile);
                sOldVer = trCur.ReadLine();
                trCur.Close();
                if (sNewVer == sOldVer)
                {
                    // Если версии совпадают и файлы sUnit.inf и sUpdateDir\sUnit.sExt существуют, то выход
                    if (File.Exists(sUpdateDir + "\\" + sUnit + "." + sExt))
                    {
                        bUpdated = true;
                        return;
                    }
                }
            }
            if (sUnit == sDll)
                sOldVer = cmn.ver.sVersion;
            else
                if (sUnit == sTerm)
                {
                    sOldVer = cmn.ver.sTermVersion;
                    // An empty terminal version skips the terminal check entirely.
                    if (sOldVer == string.Empty)
                        return;
                }
                else
                    if (sUnit == sHelp)
                    {
                        // Если каталога для документации нет - создаем его
                        if (!Directory.Exists(sDocDir))
                            Directory.CreateDirectory(sDocDir);
                        sOldVer = GetDocVersion(sDocDir + "\\" + sUnit + ".inf");
                    }
            // Разбор новой и старой версии
            stVersion newVer = Str2Ver(sNewVer);
            stVersion oldVer = Str2Ver(sOldVer);
            // Only a strictly higher version is downloaded. An equal or lower published version
            // leaves all files as they are.
            if (CompareVersions(newVer, oldVer))
            {
                // Скачать sUnit.???
                if (Download(sUnit, sExt, true))
                {
                    // Переименовать sНовый_каталог\sUnit.inf в sUpdateDir\sUnit.inf
                    File.Copy(sNewDir + "\\" + sUnit + ".inf", sUpdateDir + "\\" + sUnit + ".inf", true);
                    // The .inf moves to the Update directory only after the module has been
                    // unpacked, so a failed download never marks a version as staged.
                    File.Delete(sNewDir + "\\" + sUnit + ".inf");
                    lctQueue.WriteLog(lctQueue.Now() + " Загружено обновление " + sUnit + "." + sExt +
                        " в. " + sNewVer);
                    bUpdated = true;
                }
            }
        }

        /// <summary>
        /// Сравнение номеров версий
        /// </summary>
        /// <param name="newVer">Новая версия</param>
        /// <param name="oldVer">Старая версия</param>
        /// <returns>True если новая версия выше, иначе false</returns>
        private bool CompareVersions(stVersion newVer, stVersion oldVer)
        {
            if (newVer.Major > oldVer.Major)
                return true;
            if (newVer.Major < oldVer.Major)
                return false;
            if (newVer.Minor > oldVer.Minor)
                return true;
            if (newVer.Minor < oldVer.Minor)
                return false;
            if (newVer.Release > oldVer.Release)
                return true;
            if (newVer.Release < oldVer.Release)
                return false;
            if (newVer.Build > oldVer.Build)
                return true;
            return false;
        }

        /// <summary>
        /// Разбор строки номера версии
        /// </summary>
        /// <param name="sVer">Строка номера версии</param>
        /// <returns>Структура номера версии</returns>
        private stVersion Str2Ver(string sVer)
        {
            stVersion version= new SylaRia.stVersion();
            if (sVer.Length < 7)
                return version;
            int i = sVer.IndexOf(".", 0);
            if (i > -1)
            { 
                version.Major = Convert.ToInt32(sVer.Substring(0, i));
                sVer = sVer.Remove(0, i + 1);
                i = sVer.IndexOf(".", 0);
                if (i > -1)
                { 
                    version.Minor = Convert.ToInt32(sVer.Substring(0, i));
                    sVer = sVer.Remove(0, i + 1);
                    i = sVer.IndexOf(".", 0);
                    if (i > -1)
                    {
                        version.Release = Convert.ToInt32(sVer.Substring(0, i));
                        sVer = sVer.Remove(0, i + 1);
                        version.Build = Convert.ToInt32(sVer);
                    }
                }
            }
            return version;
        }

        /// <summary>
        /// Скачать файл модуля с сайта обновления
        /// </summary>
        /// <param name="sUnit">Имя модуля</param>
        /// <param name="sExt">Расширение модуля</param>
        private bool Download(string sUnit, string sExt)
        {
            return Download(sUnit, sExt, false);
        }
        /// <summary>
        /// Скачать файл модуля с сайта обновления
        /// </summary>
        /// <param name="sUnit">Имя модуля</param>
        /// <param name="sExt">Расширение модуля</param>
        /// <param name="bDecompress">Признак компактности</param>
        private bool Download(string sUnit, string sExt, bool bDecompress)
        {
            // With bDecompress the server file is <unit>.gz and the unpacked result is written as
            // <unit>.<ext> in the Update directory. Without it the file stays as downloaded in the
            // New directory.
            string sName = sUnit + "." + sExt;
            // Файл модуля в компактном формате sUnit.gz
            if (bDecompress)
                sName = sUnit + ".gz";
            // Both directories are created on demand, so the first check also works on a fresh
            // install.
            if (!Directory.Exists(sUpdateDir))
                Directory.CreateDirectory(sUpdateDir);
            if (!Directory.Exists(sNewDir))
                Directory.CreateDirectory(sNewDir);
            // Подключение к FTP
            FtpWebRequest request;
            // Общая папка Банка
            if (cmn.sBankFolder == null | cmn.sBankFolder == string.Empty)
                request = (FtpWebRequest)WebRequest.Create(cmn.sFTP + @"/SylaRia/" + sName);
            else
                request = (FtpWebRequest)WebRequest.Create(cmn.sFTP + @"/" + cmn.sBankFolder + @"/SylaRia/" + sName);
            if (cmn.bUseProxy)
            {
                WebProxy proxy = new WebProxy(cmn.sHttpProxy, cmn.iHttpPort);
                proxy.Credentials =
                    new NetworkCredential(cmn.sProxyUser, cmn.sProxyPassword, cmn.sProxyDomain);
                request.Proxy = proxy;
            }
            request.Credentials = new NetworkCredential(cmn.sFTPUser, cmn.sFTPPassword);
            request.Method = "RETR";
            request.UsePassive = true;
            FtpWebResponse response = null;
            FileStream fs = null;
            GZipStream zs = null;
            FileStream fsRes = null;
            string sTmpName = sUpdateDir + "\\" + sUnit + "." + sExt;
            try
            {
                // Any failure from here on, such as a file absent on the server, ends in the catch
                // below and returns false.
                response = (FtpWebResponse)request.GetResponse();
                Stream resStream = response.GetResponseStream();
                byte[] arr = { };
                int i;
                while ((i = resStream.ReadByte()) != -1)
                {
                    byte[] arr2 = new byte[arr.Length + 1];
                    arr.CopyTo(arr2, 0);
                    arr = arr2;
                    arr[arr.Length - 1] = (byte)i;
                }
                resStream.Close();
                response.Close();
                // Create new file
                string sFile = sNewDir + "\\" + sName;
                // The raw download lands in the New directory. Only the unpacked result is written
                // to the Update directory.
                fs = new FileStream(sFile, FileMode.Create);
                fs.Write(arr, 0, arr.Length);
                fs.Close();
                // Извлечение из архива в каталог обновления sUpdateDir
                if (bDecompress)
                {
                    fs = new FileStream(sFile, FileMode.Open);
                    zs = new GZipStream(fs, CompressionMode.Decompress);
                    // The buffer is sized to the compressed file, but the loop reads until Read
                    // returns 0. Output larger than the buffer is therefore written in several
                    // chunks.
                    arr = new byte[fs.Length];
                    fsRes = new FileStream(sTmpName, FileMode.Create);
                    while ((i = zs.Read(arr, 0, arr.Length)) > 0)
                        fsRes.Write(arr, 0, i);
                    zs.Close();
                    fs.Close();
                    fsRes.Close();
                    // The .gz is removed once unpacked. A later check then finds only the module
                    // and its .inf.
                    File.Delete(sFile);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Потоки закрываются, недокачанный или поврежденный модуль удаляется из каталога обновления
                if (response != null)
                    response.Close();
                // The partly written module is deleted and the error logged only when the output
                // file had been opened, that is once unpacking had started. Other failures return
                // false without a log entry.
                if (zs != null)
                    zs.Close();
                if (fs != null)
                    fs.Close();
                if (fsRes != null)
                {
                    fsRes.Close();
                    File.Delete(sTmpName);
                    lctQueue.WriteLog(lctQueue.Now() + " Ошибка распаковки " + sName + ": " + ex.Message);
                }
            }
            return false;
        }

        /// <summary>
        /// The posObj arguments of the *2 methods must be objects of this class.
        /// </summary>
        [ClassInterface(ClassInterfaceType.None)]
        [ComVisible(true)]
        /// <summary>
        /// Объект с параметрами POS
        /// </summary>
        public class POSServ
        {
            /// <summary>
            /// Идентификатор юридического лица Партнера
            /// </summary>
            public string OrgUnit;

            /// <summary>
            /// Идентификатор торговой точки Партнера
            /// </summary>
            public string BuisnessUnit;

            /// <summary>
            /// Идентификатор кассы Партнера
            /// </summary>
            public string POS;
            /// <summary>
            /// The fields start as empty strings rather than null.
            /// </summary>
            public POSServ()
            {
                OrgUnit = "";
                BuisnessUnit = "";
                POS = "";
            }
        }


        /// <summary>
        /// Коллекция объектов
        /// </summary>
        [ClassInterface(ClassInterfaceType.None)]
        [ComVisible(true)]
        public class Collection
        {
            private object[] obj;

            public Collection()
            {
                obj = new object[0];
            }

            /// <summary>
            /// Returns the new count, which equals the 1-based position of the added object. Each
            /// add copies the whole array.
            /// </summary>
            public int AddItem(object pObj)
            {
                object[] s = new object[obj.Length + 1];
                obj.CopyTo(s, 0);
                s[s.Length-1] = pObj;
                obj = s;
                return obj.Length;
            }

            public void Clear()
            {
                obj = new object[0];
            }

            public int GetCount()
            {
                return obj.Length;
            }

            public object GetItem(int nIndex)
            {
                // An index outside 0..GetCount()-1 makes GetValue throw IndexOutOfRangeException.
                return obj.GetValue(nIndex);
            }
        }

        [ClassInterface(ClassInterfaceType.None)]
        [ComVisible(true)]
        public class ArrayItems
        {
            private Collection Items;

            public ArrayItems()
            {
                this.Items = new Collection();
            }

            /// <summary>
            /// Any object is accepted here, but GetItemAt casts to Item and throws
            /// InvalidCastException for anything else.
            /// </summary>
            public int AddItem(object piItem)
            {
                return this.Items.AddItem(piItem);
            }

            public int ClearItems()
            {
                this.Items.Clear();
                // Always returns 0.
                return 0;
            }

            public int GetCount()
            {
                return this.Items.GetCount();
            }

            public Item GetItemAt(int nIndex)
            {
                return (Item) this.Items.GetItem(nIndex);
            }
        }
    }

}
