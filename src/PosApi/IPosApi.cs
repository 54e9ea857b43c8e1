namespace Calvivel.Store.PosApi
{
    using System;
    using System.ServiceModel;

    using Calvivel.Store.DeviceManager.POSInterface.PosApiInterface;

    /// <summary>
    /// This is the public surface of the client. Drawer opening is decided by configuration in the
    /// implementation, except in PaidOut, which is not declared here.
    /// </summary>
    public interface IPosApi
    {
        #region Public Methods and Operators

        /// <summary>
        ///     The log the cashier on.
        /// </summary>
        /// <param name="cashierId">
        ///     The cashier Id.
        /// </param>
        /// <returns>
        ///     The <see cref="ReturnCode" />.
        /// </returns>
        ReturnCode LogOn(string cashierId);

        /// <summary>
        ///     The log the cashier off.
        /// </summary>
        /// <returns>
        ///     The <see cref="ReturnCode" />.
        /// </returns>
        ReturnCode LogOff(string cashierId);

        /// <summary>
        ///     Sets the time on all attached devices to this machine time.
        /// </summary>
        /// <returns></returns>
        ReturnCode SetTime();

        /// <summary>
        ///     The no sale.
        /// </summary>
        /// <param name="TransId">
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
        ReturnCode NoSale(string TransId, string cashierId, string saleSubType);

        /// <summary>
        ///     The no sale auto.
        /// </summary>
        /// <param name="TransId">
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
        ReturnCode NoSaleAutoCalculateValue(string TransId, string cashierId, string saleSubType);

        /// <summary>
        ///     The non sale.
        /// </summary>
        /// <param name="TransId">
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
        ReturnCode NonSale(string TransId, string cashierId, SaleType saleType, string saleSubType, decimal amount, DateTime createdDateTime);
       
        /// <summary>
        ///     The gets the current total counted in the cash drawer
        /// </summary>
        /// <param name="totalValue">
        ///     The total value.
        /// </param>
        /// <returns>
        ///     The <see cref="ReturnCode" />.
        /// </returns>
        ReturnCode GetCurrentTotal(out decimal totalValue);

        /// <summary>
        /// Returns the current bag total. A failed call returns DrawerUnavailable with totalValue
        /// 0.
        /// </summary>
        ReturnCode GetCurrentBagTotal(out decimal totalValue);

        /// <summary>
        ///     The sale.
        /// </summary>
        /// <param name="TransId">
        ///     The trans id.
        /// </param>
        /// <param name="cashierId">
        ///     The cashier id.
        /// </param>
        /// <returns>
        ///     The <see cref="ReturnCode" />.
        /// </returns>
        ReturnCode Sale(string TransId, string cashierId, decimal saleAmount, decimal amountTendered, string saleSubType, DateTime eventDateTime);

        /// <summary>
        ///     Initiates a tare on the notes present in the bag catcher
        /// </summary>
        /// <param name="cashierId">The cashier logged onto the workstation</param>
        /// <returns>ReturnCode <see cref="ReturnCode"/></returns>
        ReturnCode InitiateTare(string cashierId);

        /// <summary>
        ///     Completes the process of tare on the notes present in the bag catcher
        /// </summary>
        /// <param name="cashierId">The cashier logged onto the workstation</param>
        /// <param name="noteOnly">
        ///     True to tare only notes (avoid possibility to tare coins also, for bill denominated currency as EUR)
        /// </param>
        /// <returns>ReturnCode <see cref="ReturnCode"/></returns>
        ReturnCode CompleteTare(string cashierId, bool noteOnly);

        /// <summary>
        ///     Seals the lift bag in the safe
        /// </summary>
        /// <param name="cashierId">The cashier logged onto the workstation</param>
        /// <returns>ReturnCode <see cref="ReturnCode"/></returns>
        ReturnCode SafeSealBag(string cashierId);

        /// <summary>
        ///     Validates a note in the safe.
        /// </summary>
        /// <param name="cashierId">The cashier currently logged onto the workstation.</param>
        /// <returns>ReturnCode <see cref="ReturnCode"/></returns>
        ReturnCode SafeValidateNote(string cashierId);

        /// <summary>
        /// Returns the note quantity through quantity, which is 0 when the call fails.
        /// </summary>
        ReturnCode SafeNoteQuantity(string cashierId, out long quantity);

        /// <summary>
        /// The service may answer CouldNotConfigureLane or LaneIdAlreadySet.
        /// </summary>
        ReturnCode ConfigureLane(string storeName, string posId, string laneId);

        #endregion
    }

    /// <summary>
    /// This contract is implemented by PosApiCallback and exposed at net.tcp port 15102. The
    /// service calls these operations to push notifications.
    /// </summary>
    [ServiceContract]
    public interface IPosApiCallback
    {
        #region events
        /// <summary>
        /// This event is not an operation contract. It is how the client relays callbacks locally.
        /// </summary>
        event CallbackEvents CallbackEvents;
        #endregion

        [OperationContract]
        void ErrorGeneral(string message, decimal? amount);

        [OperationContract]
        void ErrorDrawer(string message, decimal? amount);

        [OperationContract]
        void ErrorSafe(string message, decimal? amount);

        [OperationContract]
        void ErrorComms(string message, decimal? amount);

        [OperationContract]
        void TransactionShortWarning(string message, decimal? amount);

        [OperationContract]
        void TransactionShortError(string message, decimal? amount);

        [OperationContract]
        void TransactionOverWarning(string message, decimal? amount);

        [OperationContract]
        void TransactionOverError(string message, decimal? amount);

        [OperationContract]
        void SafeTotalWarning(string message, decimal? amount);

        [OperationContract]
        void SafeTotalError(string message, decimal? amount);

        [OperationContract]
        void DrawerCountEvent(string message, decimal? amount);

        [OperationContract]
        void SafeCountEvent(string message, decimal? amount);

        [OperationContract]
        void TotalPositionEvent(string message, decimal? amount);
    }

    /// <summary>
    /// amount is nullable, because some notifications carry no value.
    /// </summary>
    public delegate void CallbackEvents(POSNotificationType notificationType, string message, decimal? amount);

    /// <summary>
    /// This is not a data contract and is used only inside this process. Each member matches one
    /// callback operation of the same name.
    /// </summary>
    public enum POSNotificationType
    {
        ErrorGeneral,
        ErrorDrawer,
        ErrorSafe,
        ErrorComms,
        TransactionShortWarning,
        TransactionShortError,
        TransactionOverWarning,
        TransactionOverError,
        SafeTotalWarning,
        SafeTotalError,
        DrawerCountEvent,
        SafeCountEvent,
        TotalPositionEvent
    }
}
