[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Calvivel.Store.PosApi.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.ServiceModel;

    using Calvivel.Store.DeviceManager.POSInterface.PosApiInterface;
    using Calvivel.Store.DrawerSafeService;

    using Xunit;

    /// <summary>
    /// Drives PosApiManager against the stand-in service, one instance for every test, so each test
    /// reads the totals before it changes them.
    /// </summary>
    public sealed class PosApiManagerTests : IDisposable
    {
        #region Fields

        /// <summary>
        /// InitialiseEvents can open port 15102 once a process, so every test shares this host.
        /// </summary>
        private static readonly PosApiManager Events = StartEvents();

        /// <summary>
        /// This must stay declared above serviceHost: static fields initialize in textual order,
        /// and StartService passes this instance to DrawerSafeService.Host.
        /// </summary>
        private static readonly DrawerSafeService Service = new DrawerSafeService();

        /// <summary>
        /// Not readonly because CallsReturnDrawerUnavailableWhileTheServiceIsDown closes this host
        /// and replaces it.
        /// </summary>
        private static ServiceHost serviceHost = StartService();

        private static readonly DateTime Now = DateTime.Now;

        private readonly PosApiManager api = new PosApiManager();

        /// <summary>
        /// Holds only this test's notifications: Record is added in the constructor and removed in
        /// Dispose, and xUnit builds a new instance for each test.
        /// </summary>
        private readonly List<Tuple<POSNotificationType, string, decimal?>> notifications = new List<Tuple<POSNotificationType, string, decimal?>>();

        #endregion

        #region Constructors and Destructors

        public PosApiManagerTests()
        {
            Events.CallbackEvents += Record;
        }

        public void Dispose()
        {
            // Without this, the static Events would keep calling Record on finished test instances
            // and would keep them alive.
            Events.CallbackEvents -= Record;
            api.Dispose();
        }

        #endregion

        #region Jobs

        [Fact]
        public void LogsCashierOnAndOff()
        {
            Assert.Equal(ReturnCode.Success, api.LogOn("c1"));
            Assert.Equal(ReturnCode.Success, api.LogOff("c1"));
        }

        [Fact]
        public void SetsTheDevicesTime()
        {
            Assert.Equal(ReturnCode.Success, api.SetTime());
        }

        [Fact]
        public void SaleAddsToTheDrawer()
        {
            api.LogOn("c1");
            decimal before = DrawerTotal();
            Assert.Equal(ReturnCode.Success, api.Sale("T1", "c1", 12.50M, 20M, "cash", Now));
            Assert.Equal(before + 12.50M, DrawerTotal());
        }

        [Fact]
        public void NoSalesLeaveTheDrawerTotal()
        {
            api.LogOn("c1");
            decimal before = DrawerTotal();
            Assert.Equal(ReturnCode.Success, api.NoSale("T1", "c1", "check"));
            Assert.Equal(ReturnCode.Success, api.NoSaleAutoCalculateValue("T2", "c1", "check"));
            Assert.Equal(before, DrawerTotal());
        }

        [Fact]
        public void NonSalePaysIn()
        {
            api.LogOn("c1");
            decimal before = DrawerTotal();
            Assert.Equal(ReturnCode.Success, api.NonSale("T1", "c1", SaleType.PaidIn, "float", 50M, Now));
            Assert.Equal(before + 50M, DrawerTotal());
        }

        [Fact]
        public void PaidOutTakesFromTheDrawer()
        {
            api.LogOn("c1");
            decimal before = DrawerTotal();
            Assert.Equal(ReturnCode.Success, api.PaidOut("T2", "c1", 8M, 8M, false, "window cleaner", Now));
            Assert.Equal(before - 8M, DrawerTotal());
        }

        [Fact]
        public void ReportsDrawerAndBagTotals()
        {
            api.LogOn("c1");
            decimal drawerBefore = DrawerTotal(), bagBefore, bagAfter;
            api.GetCurrentBagTotal(out bagBefore);
            api.NonSale("T1", "c1", SaleType.Lift, "lift", 30M, Now);
            Assert.Equal(ReturnCode.Success, api.GetCurrentBagTotal(out bagAfter));
            Assert.Equal(bagBefore + 30M, bagAfter);
            Assert.Equal(drawerBefore - 30M, DrawerTotal());
        }

        [Fact]
        public void TaresTheBagCatcher()
        {
            api.LogOn("c1");
            Assert.Equal(ReturnCode.Success, api.InitiateTare("c1"));
            Assert.Equal(ReturnCode.Success, api.CompleteTare("c1", true));
        }

        [Fact]
        public void ValidatesCountsAndSealsNotes()
        {
            api.LogOn("c1");
            long before, quantity;
            api.SafeNoteQuantity("c1", out before);
            Assert.Equal(ReturnCode.Success, api.SafeValidateNote("c1"));
            Assert.Equal(ReturnCode.Success, api.SafeValidateNote("c1"));
            Assert.Equal(ReturnCode.Success, api.SafeNoteQuantity("c1", out quantity));
            Assert.Equal(before + 2L, quantity);
            Assert.Equal(ReturnCode.Success, api.SafeSealBag("c1"));
            api.SafeNoteQuantity("c1", out quantity);
            Assert.Equal(0L, quantity);
        }

        [Fact]
        public void ConfiguresTheLaneOnce()
        {
            Assert.Equal(ReturnCode.Success, api.ConfigureLane("Store 1", "POS1", "L1"));
            Assert.Equal(ReturnCode.LaneIdAlreadySet, api.ConfigureLane("Store 1", "POS1", "L2"));
        }

        [Fact]
        public void RelaysDeviceNotifications()
        {
            api.LogOn("c1");
            decimal before = DrawerTotal();
            api.Sale("T1", "c1", 12.50M, 20M, "cash", Now);
            // The sale's drawer change is its only step that notifies, so exactly one event is
            // expected, carrying the new total: from 40.00 the expected amount is 52.50.
            Assert.Equal(Tuple.Create(POSNotificationType.DrawerCountEvent, "Drawer total", (decimal?)(before + 12.50M)), Assert.Single(notifications));
        }

        #endregion

        #region Rules

        [Fact]
        public void TransactionsOpenTheDrawerFromSettingsAndPaidOutFromItsCaller()
        {
            api.LogOn("c1");
            // None of the first four calls passes an openDrawer argument, yet each is expected to
            // open the drawer once. PaidOut opens it only when its caller passes true.
            int before = Service.DrawerOpenings;
            api.Sale("T1", "c1", 10M, 10M, "cash", Now);
            api.NoSale("T2", "c1", "check");
            api.NoSaleAutoCalculateValue("T3", "c1", "check");
            api.NonSale("T4", "c1", SaleType.PaidIn, "float", 5M, Now);
            Assert.Equal(before + 4, Service.DrawerOpenings);
            api.PaidOut("T5", "c1", 1M, 1M, false, "stamps", Now);
            Assert.Equal(before + 4, Service.DrawerOpenings);
            api.PaidOut("T6", "c1", 1M, 1M, true, "stamps", Now);
            Assert.Equal(before + 5, Service.DrawerOpenings);
        }

        [Fact]
        public void EachCallbackReachesCallbackEventsUnderItsOwnName()
        {
            var factory = new ChannelFactory<IPosApiCallback>(new NetTcpBinding(), "net.tcp://localhost:15102/CallBack");
            IPosApiCallback callback = factory.CreateChannel();
            decimal? amount = null;
            // Special-name members such as accessors are skipped. Each remaining operation must
            // take a message and a nullable amount and share its name with a POSNotificationType
            // member, or Invoke or Enum.Parse throws.
            foreach (MethodInfo operation in typeof(IPosApiCallback).GetMethods().Where(m => !m.IsSpecialName))
            {
                notifications.Clear();
                operation.Invoke(callback, new object[] { operation.Name + " message", amount });
                var expected = (POSNotificationType)Enum.Parse(typeof(POSNotificationType), operation.Name);
                Assert.Equal(Tuple.Create(expected, operation.Name + " message", amount), Assert.Single(notifications));
                // The amount alternates between null and 7.25, so both cases get checked.
                amount = amount == null ? 7.25M : (decimal?)null;
            }

            factory.Close();
        }

        [Fact]
        public void CallsReturnDrawerUnavailableWhileTheServiceIsDown()
        {
            decimal total;
            serviceHost.Close();
            try
            {
                // Closing the host must make the manager return DrawerUnavailable instead of
                // throwing.
                Assert.Equal(ReturnCode.DrawerUnavailable, api.LogOn("c1"));
                Assert.Equal(ReturnCode.DrawerUnavailable, api.GetCurrentTotal(out total));
            }
            finally
            {
                // The new host reopens over the same Service, so later tests still see the same
                // totals and cashiers.
                serviceHost = StartService();
            }
        }

        #endregion

        #region Methods

        private static ServiceHost StartService()
        {
            ServiceHost host = DrawerSafeService.Host(Service);
            host.Open();
            return host;
        }

        private static PosApiManager StartEvents()
        {
            var manager = new PosApiManager();
            manager.InitialiseEvents();
            return manager;
        }

        private void Record(POSNotificationType notificationType, string message, decimal? amount)
        {
            notifications.Add(Tuple.Create(notificationType, message, amount));
        }

        private decimal DrawerTotal()
        {
            decimal total;
            // Asserting Success here makes a failed read fail the calling test instead of passing
            // back a zero total.
            Assert.Equal(ReturnCode.Success, api.GetCurrentTotal(out total));
            return total;
        }

        #endregion
    }
}
