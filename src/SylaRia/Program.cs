/*
 * Console entry point that creates a SylaRia instance, initialises it, requests the balance for
 * one fixed identifier and prints the decimal result.
 */
using System;
using System.Xml.XPath;
using System.Windows.Forms;
using daltenia;

namespace SylaRia {
    static class Program {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        static void Main() {
            SylaRia sylaria = new SylaRia();
            sylaria.Init();

            decimal dBalance = sylaria.Balance("2550000000015");
            Console.WriteLine(dBalance);
        }
    }
}
