/*
 * Runs one cashier's session through PosApiManager and prints each return code. It subscribes a
 * console printer to CallbackEvents and calls InitialiseEvents before the first transaction, so
 * notifications raised during the calls have a listener. It then logs on, records a 12.50 sale
 * tendered with 20, reads the drawer total and logs off; the using block disposes the manager at
 * the end.
 */
namespace Calvivel.Store.PosApiExample
{
    using System;

    using Calvivel.Store.DeviceManager.POSInterface.PosApiInterface;
    using Calvivel.Store.PosApi;

    /// <summary>
    /// Shows how a point-of-sale program drives the drawer and safe service: one cashier's sale.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            using (var api = new PosApiManager())
            {
                api.CallbackEvents += (type, message, amount) => Console.WriteLine("Notification " + type + ": " + message + " " + amount);
                api.InitialiseEvents();

                Console.WriteLine("LogOn: " + api.LogOn("cashier1"));
                Console.WriteLine("Sale: " + api.Sale("T1", "cashier1", 12.50M, 20M, "cash", DateTime.Now));
                decimal total;
                ReturnCode returnCode = api.GetCurrentTotal(out total);
                Console.WriteLine("GetCurrentTotal: " + returnCode + ", drawer total " + total);
                Console.WriteLine("LogOff: " + api.LogOff("cashier1"));
            }
        }
    }
}
