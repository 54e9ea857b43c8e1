// A stand-in for the store's local drawer and safe service, which commands the cash drawer and
// safe devices and is not part of this repository. It keeps the drawer, bag and safe in memory,
// answers IPosApiInterface at net.tcp://localhost:15101/PosApiInterface and sends the client's
// device notifications to net.tcp://localhost:15102/CallBack.
namespace Calvivel.Store.DrawerSafeService
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.ServiceModel.Description;
    using System.Threading;

    using Calvivel.Store.DeviceManager.POSInterface.PosApiInterface;
    using Calvivel.Store.PosApi;

    /// <summary>
    /// One instance holds the state of the drawer, the bag and the safe for every call.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class DrawerSafeService : IPosApiInterface
    {
        #region Fields

        private readonly HashSet<string> loggedOn = new HashSet<string>();

        private decimal drawerTotal;

        private decimal bagTotal;

        private long notes;

        private bool tareStarted;

        private string lane;

        private ChannelFactory<IPosApiCallback> callbackFactory;

        private IPosApiCallback callback;

        #endregion

        #region Properties

        /// <summary>
        /// How many times a transaction opened the drawer.
        /// </summary>
        public int DrawerOpenings { get; private set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Hosts the service on port 15101; the caller opens and closes the host.
        /// </summary>
        public static ServiceHost Host(DrawerSafeService service)
        {
            var host = new ServiceHost(service);
            // Mono's net.tcp listener can lose a client that connects while an earlier session is
            // closing; taking one session at a time keeps them apart.
            host.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentSessions = 1 });
            host.AddServiceEndpoint(typeof(IPosApiInterface), new NetTcpBinding(), "net.tcp://localhost:15101/PosApiInterface");
            return host;
        }

        public static void Main()
        {
            using (ServiceHost host = Host(new DrawerSafeService()))
            {
                host.Open();
                Console.WriteLine("Drawer and safe stand-in listening on net.tcp://localhost:15101/PosApiInterface; Enter stops it");
                if (Console.ReadLine() == null)
                {
                    // No console to read: serve until the process ends.
                    Thread.Sleep(Timeout.Infinite);
                }
            }
        }

        public ReturnCode LogOn(string cashierId)
        {
            Log("LogOn " + cashierId);
            if (string.IsNullOrEmpty(cashierId))
            {
                return ReturnCode.InvalidParameter;
            }

            loggedOn.Add(cashierId);
            return ReturnCode.Success;
        }

        public ReturnCode LogOff(string cashierId)
        {
            Log("LogOff " + cashierId);
            return loggedOn.Remove(cashierId) ? ReturnCode.Success : ReturnCode.InvalidParameter;
        }

        public ReturnCode SetTime()
        {
            Log("SetTime " + DateTime.Now);
            return ReturnCode.Success;
        }

        public ReturnCode NoSale(string TransId, string cashierId, string saleSubType, bool openDrawer)
        {
            Log("NoSale " + TransId + " " + cashierId);
            if (!IsLoggedOn(cashierId))
            {
                return ReturnCode.InvalidParameter;
            }

            OpenDrawer(TransId, openDrawer);
            return ReturnCode.Success;
        }

        public ReturnCode NoSaleAutoCalculateValue(string TransId, string cashierId, string saleSubType, bool openDrawer)
        {
            Log("NoSaleAutoCalculateValue " + TransId + " " + cashierId);
            if (!IsLoggedOn(cashierId))
            {
                return ReturnCode.InvalidParameter;
            }

            OpenDrawer(TransId, openDrawer);
            Notify(POSNotificationType.DrawerCountEvent, "Drawer total", drawerTotal);
            return ReturnCode.Success;
        }

        public ReturnCode NonSale(string TransId, string cashierId, SaleType saleType, string saleSubType, decimal amount, bool openDrawer, DateTime createdDateTime)
        {
            Log("NonSale " + TransId + " " + cashierId + " " + saleType + " " + amount);
            if (!IsLoggedOn(cashierId) || amount <= 0 || saleType == SaleType.Sale || saleType == SaleType.NoSale || saleType == SaleType.NoSaleAuto)
            {
                return ReturnCode.InvalidParameter;
            }

            if (saleType == SaleType.PaidIn || saleType == SaleType.Replenishment)
            {
                ChangeDrawer(amount);
            }
            else
            {
                ChangeDrawer(-amount);
            }

            if (saleType == SaleType.Lift)
            {
                bagTotal += amount;
                Notify(POSNotificationType.SafeCountEvent, "Bag total", bagTotal);
            }

            OpenDrawer(TransId, openDrawer);
            return ReturnCode.Success;
        }

        public ReturnCode Sale(string TransId, string cashierId, decimal saleAmount, decimal amountTendered, bool openDrawer, string saleSubType, DateTime createdDateTime)
        {
            Log("Sale " + TransId + " " + cashierId + " " + saleAmount + " tendered " + amountTendered);
            if (!IsLoggedOn(cashierId) || amountTendered < saleAmount)
            {
                return ReturnCode.InvalidParameter;
            }

            ChangeDrawer(saleAmount);
            OpenDrawer(TransId, openDrawer);
            return ReturnCode.Success;
        }

        public ReturnCode PaidOut(string transId, string cashierId, decimal saleAmount, decimal amountTendered, bool openDrawer, string saleSubType, DateTime eventDateTime)
        {
            Log("PaidOut " + transId + " " + cashierId + " " + saleAmount);
            if (!IsLoggedOn(cashierId))
            {
                return ReturnCode.InvalidParameter;
            }

            ChangeDrawer(-saleAmount);
            OpenDrawer(transId, openDrawer);
            return ReturnCode.Success;
        }

        public ReturnCode InitiateTare(string cashierId)
        {
            Log("InitiateTare " + cashierId);
            if (!IsLoggedOn(cashierId))
            {
                return ReturnCode.InvalidParameter;
            }

            tareStarted = true;
            return ReturnCode.Success;
        }

        public ReturnCode CompleteTare(string cashierId, bool noteOnly)
        {
            Log("CompleteTare " + cashierId + " noteOnly " + noteOnly);
            if (!IsLoggedOn(cashierId) || !tareStarted)
            {
                return ReturnCode.InvalidParameter;
            }

            tareStarted = false;
            return ReturnCode.Success;
        }

        public ReturnCode SafeSealBag(string cashierId)
        {
            Log("SafeSealBag " + cashierId);
            if (!IsLoggedOn(cashierId))
            {
                return ReturnCode.InvalidParameter;
            }

            if (notes == 0 && bagTotal == 0)
            {
                return ReturnCode.SealUnavailable;
            }

            notes = 0;
            bagTotal = 0;
            Notify(POSNotificationType.SafeCountEvent, "Bag total", bagTotal);
            return ReturnCode.Success;
        }

        public ReturnCode SafeValidateNote(string cashierId)
        {
            Log("SafeValidateNote " + cashierId);
            if (!IsLoggedOn(cashierId))
            {
                return ReturnCode.InvalidParameter;
            }

            notes++;
            Notify(POSNotificationType.SafeCountEvent, "Bag total", bagTotal);
            return ReturnCode.Success;
        }

        public ReturnCode SafeNoteQuantity(string cashierId, out long quantity)
        {
            Log("SafeNoteQuantity " + cashierId);
            quantity = 0L;
            if (!IsLoggedOn(cashierId))
            {
                return ReturnCode.InvalidParameter;
            }

            quantity = notes;
            return ReturnCode.Success;
        }

        public ReturnCode ConfigureLane(string storeName, string posId, string laneId)
        {
            Log("ConfigureLane " + storeName + " " + posId + " " + laneId);
            if (string.IsNullOrEmpty(storeName) || string.IsNullOrEmpty(posId) || string.IsNullOrEmpty(laneId))
            {
                return ReturnCode.CouldNotConfigureLane;
            }

            if (lane != null)
            {
                return ReturnCode.LaneIdAlreadySet;
            }

            lane = laneId;
            return ReturnCode.Success;
        }

        public ReturnCode GetCurrentTotal(out decimal totalValue)
        {
            Log("GetCurrentTotal " + drawerTotal);
            totalValue = drawerTotal;
            return ReturnCode.Success;
        }

        public ReturnCode GetCurrentBagTotal(out decimal totalValue)
        {
            Log("GetCurrentBagTotal " + bagTotal);
            totalValue = bagTotal;
            return ReturnCode.Success;
        }

        #endregion

        #region Methods

        private static void Log(string line)
        {
            Console.WriteLine("[stand-in] " + line);
        }

        private bool IsLoggedOn(string cashierId)
        {
            return loggedOn.Contains(cashierId);
        }

        private void ChangeDrawer(decimal amount)
        {
            drawerTotal += amount;
            Notify(POSNotificationType.DrawerCountEvent, "Drawer total", drawerTotal);
        }

        private void OpenDrawer(string transId, bool openDrawer)
        {
            if (openDrawer)
            {
                DrawerOpenings++;
                Log("drawer opened for " + transId);
            }
        }

        /// <summary>
        /// Sends one notification to the client's callback host, on one channel kept open while it
        /// works and opened afresh once when it fails. A client that is not listening is logged and
        /// does not change the operation's answer.
        /// </summary>
        private void Notify(POSNotificationType type, string message, decimal amount)
        {
            for (int attempt = 0; attempt < 2; attempt++)
            {
                try
                {
                    if (callback == null)
                    {
                        callbackFactory = new ChannelFactory<IPosApiCallback>(new NetTcpBinding(), "net.tcp://localhost:15102/CallBack");
                        callback = callbackFactory.CreateChannel();
                    }

                    if (type == POSNotificationType.DrawerCountEvent)
                    {
                        callback.DrawerCountEvent(message, amount);
                    }
                    else
                    {
                        callback.SafeCountEvent(message, amount);
                    }

                    return;
                }
                catch (Exception ex)
                {
                    callbackFactory.Abort();
                    callback = null;
                    if (attempt == 1)
                    {
                        Log("notification " + type + " not sent: " + ex.Message);
                    }
                }
            }
        }

        #endregion
    }
}
