using System.Runtime.InteropServices;

namespace SylaRia
{
    /// <summary>
    /// Товарная позиция чека
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public class Item
    {
        /// <summary>
        /// Номер позиции в чеке
        /// </summary>
        public int PositionNumber;
        /// <summary>
        /// Артикул товара
        /// </summary>
        public string Article;
        /// <summary>
        /// Цена товара
        /// </summary>
        public decimal Price;
        /// <summary>
        /// Количество товара
        /// </summary>
        public decimal Quantity;
        /// <summary>
        /// Сумма позиции
        /// </summary>
        public decimal Summ;
        /// <summary>
        /// Оплата позиции бонусами
        /// </summary>
        public decimal Discount;
        /// <summary>
        /// Сумма позиции за вычетом оплаты бонусами
        /// </summary>
        public decimal SummDiscounted;
        /// <summary>
        /// Минимальная сумма оплаты позиции деньгами
        /// </summary>
        public decimal MinPayment;
    }
}
