namespace Calvivel.Store.PosApi
{
    using System;
    using System.Configuration;
    using System.Diagnostics;
    using System.ServiceModel;
    using System.Threading;

    using Calvivel.Store.DeviceManager.POSInterface.PosApiInterface;

    public sealed class PosApiManager : IDisposable, IPosApi
    {
        #region Constructors and Destructors

        public PosApiManager()
        {
            // A missing or malformed calvivelPosApiSettings section must not stop construction, so
            // both cases fall back to not opening the drawer.
            try
            {
                Settings settings = ConfigurationManager.GetSection("calvivelPosApiSettings") as Settings;

                if (settings != null)
                {
                    OpenDrawerForTransactions = settings.OpenDrawerOnTransactions;
                }
                else
                {
                    OpenDrawerForTransactions = false;
                }
            }
            catch (ConfigurationErrorsException ex)
            {
                OpenDrawerForTransactions = false;
                Trace.WriteLine(ex.Message);
            }

            Console.WriteLine("API initialisation begins");
            // Supplies the random delay PosApiFaulted waits before reopening a channel.
            WaitTime = new Random();
            FailingConnection = false;
            // Five-minute send and receive timeouts bound how long one service call can block its
            // caller; the factory is built once here and every OpenChannel creates its proxy from
            // it.
            var binding = new NetTcpBinding { SendTimeout = new TimeSpan(0, 5, 0), ReceiveTimeout = new TimeSpan(0, 5, 0) };
            ChannelFactory = new ChannelFactory<IPosApiInterface>(binding);
            Console.WriteLine("PosApiManager Initialised");
        }

        #endregion

        #region Properties

        /// <summary>
        /// Created once in the constructor and closed only by Dispose.
        /// </summary>
        private ChannelFactory<IPosApiInterface> ChannelFactory { get; set; }

        /// <summary>
        /// The current proxy; OpenChannel replaces it, and the call lambdas, PosApiFaulted and
        /// CloseChannel act on whatever it holds at that moment rather than on a channel passed to
        /// them.
        /// </summary>
        private IPosApiInterface PosApiInterface { get; set; }

        private Random WaitTime { get; set; }

        /// <summary>
        /// Set true just before PosApiFaulted reopens and cleared by PosApiOpened, so a fault leads
        /// to at most one reopen until some channel opens successfully.
        /// </summary>
        private bool FailingConnection { get; set; }

        /// <summary>
        /// Fixed at construction and passed to NoSale, NoSaleAutoCalculateValue, NonSale and Sale;
        /// PaidOut takes its own flag instead.
        /// </summary>
        private bool OpenDrawerForTransactions { get; set; }

        /// <summary>
        /// Assigned only after InitialiseEvents opens the host, so it stays null when hosting fails
        /// or never happens, and Dispose then skips it.
        /// </summary>
        private ServiceHost CallbackHost { get; set; }

        /// <summary>
        /// Static, so it is shared by every PosApiManager in the process; each InitialiseEvents
        /// call replaces it with a new instance.
        /// </summary>
        private static PosApiCallback PosApiCallback { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Runs one service call on a freshly opened channel and closes it afterwards. The result
        /// stays DrawerUnavailable unless the call returns; counter is never raised, so there is a
        /// single attempt and the trace always reports retry 0.
        /// </summary>
        private ReturnCode CallMethod(Func<ReturnCode> method)
        {
            UInt32 counter = 0;
            ReturnCode returnCode = ReturnCode.DrawerUnavailable;

            Console.WriteLine("Opening channel");
            OpenChannel();

            try
            {
                returnCode = method.Invoke();
            }
            catch (ObjectDisposedException)
            {
                // The call is not repeated here, so the caller gets DrawerUnavailable, and the
                // channel opened here is closed again by CloseChannel below.
                OpenChannel();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Call failed (retry " + counter + "): " + ex.Message);
                Console.WriteLine("Call failed: " + ex.Message);
                if (ex.InnerException != null)
                {
                    Console.WriteLine("Call failed: " + ex.InnerException.Message);
                }
            }

            // Reached after success and failure alike, so every call leaves no open channel
            // behind.
            CloseChannel();
            return returnCode;
        }

        /// <summary>
        /// Raised by each channel OpenChannel creates; a successful open clears FailingConnection
        /// so a later fault may trigger a reopen again.
        /// </summary>
        void PosApiOpened(object sender, EventArgs e)
        {
            Console.WriteLine("Proxy opened");
            FailingConnection = false;
        }

        /// <summary>
        /// Closes whatever proxy PosApiInterface currently holds, waits a random 100 to 499 ms (the
        /// upper bound of Random.Next is exclusive), then reopens only if no fault-triggered reopen
        /// is already pending.
        /// </summary>
        void PosApiFaulted(object sender, EventArgs e)
        {
            Console.WriteLine("Proxy faulted");
            try
            {
                ((ICommunicationObject)PosApiInterface).Close();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Connection failed: " + ex.Message);
                Console.WriteLine("Connection failed: " + ex.Message);
            }
            finally
            {
                // Runs whether Close succeeded or threw, so a failed close still leads to the
                // delay and the reopen check.
                Thread.Sleep(WaitTime.Next(100, 500));
                if (!FailingConnection)
                {
                    // Set before OpenChannel so that a fault raised by the reopened channel itself
                    // does not start a further reopen.
                    FailingConnection = true;
                    OpenChannel();
                }
            }
        }

        private void OpenChannel()
        {
            // The endpoint is fixed here and not read from configuration.
            var address = new EndpointAddress("net.tcp://localhost:15101/PosApiInterface");

            try
            {
                // Under Mono CreateChannel already connects, so it fails too when the service is
                // not running, and PosApiInterface keeps the previous channel, or none.
                PosApiInterface = ChannelFactory.CreateChannel(address);
                ((ICommunicationObject)PosApiInterface).Faulted += PosApiFaulted;
                ((ICommunicationObject)PosApiInterface).Opened += PosApiOpened;
                ((ICommunicationObject)PosApiInterface).Open();
            }
            catch (Exception ex)
            {
                // Only logged, so callers then go on with whatever PosApiInterface holds and their
                // own catch blocks handle the resulting failure.
                Console.WriteLine("Connection failed: " + ex.Message);
            }
        }

        /// <summary>
        /// A faulted channel is aborted, because Close would throw, and a missing one is skipped, so
        /// a failed call still returns its return code.
        /// </summary>
        private void CloseChannel()
        {
            var channel = (ICommunicationObject)PosApiInterface;
            if (channel?.State == CommunicationState.Faulted)
            {
                channel.Abort();
            }
            else
            {
                channel?.Close();
            }
        }
        #endregion


        /// <summary>
        ///     The logs the cashier on.
        /// </summary>
        /// <param name="cashierId">
        ///     The cashier Id.
        /// </param>
        /// <returns>
        ///     The <see cref="ReturnCode" />.
        /// </returns>
        public ReturnCode LogOn(string cashierId)
        {
            
            // The lambda reads PosApiInterface only when CallMethod invokes it, that is after
            // CallMethod has opened the new channel; every other single-attempt operation below is
            // built the same way.
            return CallMethod(() => PosApiInterface.LogOn(cashierId));
        }

        /// <summary>
        ///     The log the cashier off.
        /// </summary>
        /// <returns>
        ///     The <see cref="ReturnCode" />.
        /// </returns>
        public ReturnCode LogOff(string cashierId)
        {
            return CallMethod(() => PosApiInterface.LogOff(cashierId));
        }

        /// <summary>
        ///     Sets the time on all attached devices to this machine time.
        /// </summary>
        /// <returns></returns>
        public ReturnCode SetTime()
        {
            return CallMethod(() => PosApiInterface.SetTime());
        }

        /// <summary>
        ///     The gets the current total counted in the cash drawer
        /// </summary>
        /// <param name="totalValue">
        ///     The total value.
        /// </param>
        /// <returns>
        ///     The <see cref="ReturnCode" />.
        /// </returns>
        public ReturnCode GetCurrentTotal(out decimal totalValue)
        {
            bool success = false;
            UInt32 counter;
            totalValue = 0M;
            // Returned unchanged if all three attempts throw.
            ReturnCode returnCode = ReturnCode.DrawerUnavailable;

            Console.WriteLine("Opening channel");
            OpenChannel();

            // Up to three attempts, counter 0, 1 and 2: success ends the loop,
            // ObjectDisposedException reopens the channel before the next attempt, and any other
            // exception retries on the same channel. For example, a disposed channel on attempt 0
            // followed by a return on attempt 1 yields the service's code.
            for (counter = 0; !success && counter < 3; counter++)
            {
                try
                {
                    returnCode = PosApiInterface.GetCurrentTotal(out totalValue);
                    success = true;
                }
                catch (ObjectDisposedException)
                {
                    OpenChannel();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Call failed (retry " + counter + "): " + ex.Message);
                    Console.WriteLine("Call failed: " + ex.Message);
                    if (ex.InnerException != null)
                    {
                        Console.WriteLine("Call failed: " + ex.InnerException.Message);
                    }
                }
            }

            CloseChannel();
            return returnCode;
        }

        /// <summary>
        /// Same three-attempt loop as GetCurrentTotal, calling GetCurrentBagTotal on the service.
        /// </summary>
        public ReturnCode GetCurrentBagTotal(out decimal totalValue)
        {
            bool success = false;
            UInt32 counter;
            totalValue = 0M;
            ReturnCode returnCode = ReturnCode.DrawerUnavailable;

            Console.WriteLine("Opening channel");
            OpenChannel();

            for (counter = 0; !success && counter < 3; counter++)
            {
                try
                {
                    returnCode = PosApiInterface.GetCurrentBagTotal(out totalValue);
                    success = true;
                }
                catch (ObjectDisposedException)
                {
                    OpenChannel();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Call failed (retry " + counter + "): " + ex.Message);
                    Console.WriteLine("Call failed: " + ex.Message);
                    if (ex.InnerException != null)
                    {
                        Console.WriteLine("Call failed: " + ex.InnerException.Message);
                    }
                }
            }

            CloseChannel();
            return returnCode;
        }

        /// <summary>
        ///     The no sale.
        /// </summary>
        /// <param name="transId">
        ///     The trans id.
        /// </param>
        /// <param name="cashierId">
        ///     The cashier id.
        /// </param>
        /// <param name="saleSubType">
        ///     The sale sub type.
        /// </param>
        /// <returns>
        ///     The <see cref="ReturnCode" />.
        /// </returns>
        public ReturnCode NoSale(string transId, string cashierId, string saleSubType)
        {

            // The drawer flag comes from configuration, not from the caller, here and in
            // NoSaleAutoCalculateValue, NonSale and Sale.
            return CallMethod(() => PosApiInterface.NoSale(transId, cashierId, saleSubType, OpenDrawerForTransactions));
        }

        /// <summary>
        ///     The no sale auto.
        /// </summary>
        /// <param name="transId">
        ///     The trans id.
        /// </param>
        /// <param name="cashierId">
        ///     The cashier id.
        /// </param>
        /// <param name="saleSubType">
        ///     The sale sub type.
        /// </param>
        /// <returns>
        ///     The <see cref="ReturnCode" />.
        /// </returns>
        public ReturnCode NoSaleAutoCalculateValue(string transId, string cashierId, string saleSubType)
        {
            return CallMethod(() => PosApiInterface.NoSaleAutoCalculateValue(transId, cashierId, saleSubType, OpenDrawerForTransactions));
        }

        /// <summary>
        ///     The non sale.
        /// </summary>
        /// <param name="transId">
        ///     The trans id.
        /// </param>
        /// <param name="cashierId">
        ///     The cashier id.
        /// </param>
        /// <param name="saleType">
        ///     The sale type.
        /// </param>
        /// <param name="saleSubType">
        ///     The sale sub type.
        /// </param>
        /// <param name="amount">
        ///     The amount.
        /// </param>
        /// <returns>
        ///     The <see cref="ReturnCode" />.
        /// </returns>
        public ReturnCode NonSale(string transId, string cashierId, SaleType saleType, string saleSubType, decimal amount, DateTime createdDateTime)
        {
            return CallMethod(() => PosApiInterface.NonSale(transId, cashierId, saleType, saleSubType, amount, OpenDrawerForTransactions, createdDateTime));
        }

        /// <summary>
        ///     The sale.
        /// </summary>
        /// <param name="transId">
        ///     The trans id.
        /// </param>
        /// <param name="cashierId">
        ///     The cashier id.
        /// </param>
        /// <returns>
        ///     The <see cref="ReturnCode" />.
        /// </returns>
        public ReturnCode Sale(string transId, string cashierId, decimal saleAmount, decimal amountTendered, string saleSubType, DateTime eventDateTime)
        {
            return CallMethod(() => PosApiInterface.Sale(transId, cashierId, saleAmount, amountTendered, OpenDrawerForTransactions, saleSubType, eventDateTime));
        }

        /// <summary>
        /// Unlike Sale, the drawer flag is the caller's openDrawer; PaidOut is not part of IPosApi,
        /// so it is reachable only through PosApiManager itself.
        /// </summary>
        public ReturnCode PaidOut(string transId, string cashierId, decimal saleAmount, decimal amountTendered, bool openDrawer, string saleSubType, DateTime eventDateTime)
        {
            return CallMethod(() => PosApiInterface.PaidOut(transId, cashierId, saleAmount, amountTendered, openDrawer, saleSubType, eventDateTime));
        }

        /// <summary>
        /// InitiateTare and CompleteTare are separate single-attempt calls on separate channels;
        /// nothing here enforces their order.
        /// </summary>
        public ReturnCode InitiateTare(string cashierId)
        {
            return CallMethod(() => PosApiInterface.InitiateTare(cashierId));
        }

        public ReturnCode CompleteTare(string cashierId, bool noteOnly)
        {
            return CallMethod(() => PosApiInterface.CompleteTare(cashierId, noteOnly));
        }

        public ReturnCode SafeSealBag(string cashierId)
        {
            return CallMethod(() => PosApiInterface.SafeSealBag(cashierId));
        }

        public ReturnCode SafeValidateNote(string cashierId)
        {
            return CallMethod(() => PosApiInterface.SafeValidateNote(cashierId));
        }

        /// <summary>
        /// Same three-attempt loop as GetCurrentTotal, with quantity starting at zero.
        /// </summary>
        public ReturnCode SafeNoteQuantity(string cashierId, out long quantity)
        {
            bool success = false;
            UInt32 counter;
            quantity = 0L;
            ReturnCode returnCode = ReturnCode.DrawerUnavailable;

            Console.WriteLine("Opening channel");
            OpenChannel();

            for (counter = 0; !success && counter < 3; counter++)
            {
                try
                {
                    returnCode = PosApiInterface.SafeNoteQuantity(cashierId, out quantity);
                    success = true;
                }
                catch (ObjectDisposedException)
                {
                    OpenChannel();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Call failed (retry " + counter + "): " + ex.Message);
                    Console.WriteLine("Call failed: " + ex.Message);
                    if (ex.InnerException != null)
                    {
                        Console.WriteLine("Call failed: " + ex.InnerException.Message);
                    }
                }
            }

            CloseChannel();
            return returnCode;
        }

        public ReturnCode ConfigureLane(string storeName, string posId, string laneId)
        {
            // Codes the service returns, such as CouldNotConfigureLane or LaneIdAlreadySet, pass
            // through unchanged; an exception yields DrawerUnavailable.
            return CallMethod(() => PosApiInterface.ConfigureLane(storeName, posId, laneId));
        }

        #region events
        /// <summary>
        /// Raised for each notification the callback host receives once InitialiseEvents has run;
        /// with no subscriber, notifications are dropped.
        /// </summary>
        public event CallbackEvents CallbackEvents;

        /// <summary>
        /// Hosts the static PosApiCallback as a WCF service and relays its events through
        /// CallbackEvents; each call creates a new callback object and a new host.
        /// </summary>
        public void InitialiseEvents()
        {
            PosApiCallback = new PosApiCallback();
            PosApiCallback.CallbackEvents += PosApiCallback_CallbackEvents;

            // Passing an instance needs the InstanceContextMode.Single behavior PosApiCallback
            // declares; the endpoint added below uses its own absolute address with port 15102.
            ServiceHost host = new ServiceHost(PosApiCallback, new Uri("net.tcp://localhost"));

            host.Closed += Host_Closed;
            host.Closing += Host_Closing;
            host.Faulted += Host_Faulted;
            host.Opened += Host_Opened;
            host.Opening += Host_Opening;
            host.UnknownMessageReceived += Host_UnknownMessageReceived;

            NetTcpBinding binding = new NetTcpBinding();
            // Callback traffic gets 90-second timeouts, shorter than the five minutes used for
            // outgoing calls.
            binding.ReceiveTimeout = new TimeSpan(0, 1, 30);
            binding.SendTimeout = new TimeSpan(0, 1, 30);
            host.AddServiceEndpoint(typeof(IPosApiCallback), binding, "net.tcp://localhost:15102/CallBack");

            try
            {
                // If Open throws, the exception is only printed and CallbackHost stays unset, so
                // no notifications arrive and Dispose has no host to close.
                host.Open();
                CallbackHost = host;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// These host lifecycle handlers only log; none of them reopens a faulted host.
        /// </summary>
        private void Host_Opening(object sender, EventArgs e)
        {
            Console.WriteLine("Connection opening: {0}", e.ToString());
        }

        private void Host_Opened(object sender, EventArgs e)
        {
            Console.WriteLine("Connection opened: {0}", e.ToString());
        }

        private void Host_UnknownMessageReceived(object sender, UnknownMessageReceivedEventArgs e)
        {
            Console.WriteLine("Unknow Message Received: {0}", e.Message);
        }

        private void Host_Faulted(object sender, EventArgs e)
        {
            Console.WriteLine("The connection has faulted: {0}", e.ToString());
        }

        private void Host_Closing(object sender, EventArgs e)
        {
            Console.WriteLine("The connection is closing: {0}", e.ToString());
        }

        private void Host_Closed(object sender, EventArgs e)
        {
            Console.WriteLine("The connection has been closed: {0}", e.ToString());
        }

        /// <summary>
        /// Re-raises the callback object's event from this manager, so subscribers attach to
        /// PosApiManager and never touch the static PosApiCallback.
        /// </summary>
        private void PosApiCallback_CallbackEvents(POSNotificationType notificationType, string message, decimal? amount)
        {
            CallbackEvents?.Invoke(notificationType, message, amount);
        }
        #endregion

        #region IDisposable Support
        private bool disposedValue;

        /// <summary>
        /// The channel factory and the callback host opened by InitialiseEvents are closed, and
        /// repeat calls do nothing.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // ChannelFactory is always set by the constructor, so it needs no null check.
                    ChannelFactory.Close();
                    CallbackHost?.Close();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // No finalizer is declared, so this is the only path that closes the factory and the
            // host.
            Dispose(true);
        }
        #endregion
    }
}
