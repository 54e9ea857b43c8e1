namespace Calvivel.Store.DeviceManager.POSInterface.PosApiInterface
{
    using System;
    using System.Runtime.Serialization;
    using System.ServiceModel;

    /// <summary>
    /// This is the WCF contract of the local drawer and safe service. Operation names and parameter
    /// order have to match the service side.
    /// </summary>
    [ServiceContract]
    public interface IPosApiInterface
    {
        #region Public Methods and Operators

        /// <summary>
        ///     The log the cashier on.
        /// </summary>
        /// <param name="cashierId">
        ///     The cashier id.
        /// </param>
        /// <returns>
        ///     The <see cref="ReturnCode" />.
        /// </returns>
        [OperationContract]
        ReturnCode LogOn(string cashierId);

        /// <summary>
        ///     The log the cashier off.
        /// </summary>
        /// <param name="cashierId">
        ///     The cashier id.
        /// </param>
        /// <returns>
        ///     The <see cref="ReturnCode" />.
        /// </returns>
        [OperationContract]
        ReturnCode LogOff(string cashierId);

        /// <summary>
        ///     Sets the time on all attached devices to this machine
        ///     time.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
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
        /// <param name="openDrawer">
        ///     The open Drawer.
        /// </param>
        /// <returns>
        ///     The <see cref="ReturnCode" />.
        /// </returns>
        [OperationContract]
        ReturnCode NoSale(string TransId, string cashierId, string saleSubType, bool openDrawer);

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
        ///     The sale Sub Type.
        /// </param>
        /// <param name="openDrawer">
        ///     The open Drawer.
        /// </param>
        /// <returns>
        ///     The <see cref="ReturnCode" />.
        /// </returns>
        [OperationContract]
        ReturnCode NoSaleAutoCalculateValue(string TransId, string cashierId, string saleSubType, bool openDrawer);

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
        /// <param name="openDrawer">
        ///     The open Drawer.
        /// </param>
        /// <returns>
        ///     The <see cref="ReturnCode" />.
        /// </returns>
        [OperationContract]
        ReturnCode NonSale(string TransId, string cashierId, SaleType saleType, string saleSubType, decimal amount, bool openDrawer, DateTime createdDateTime);

        /// <summary>
        ///     The sale.
        /// </summary>
        /// <param name="TransId">
        ///     The trans id.
        /// </param>
        /// <param name="cashierId">
        ///     The cashier id.
        /// </param>
        /// <param name="saleAmount">
        ///     The sale Amount.
        /// </param>
        /// <param name="amountTendered">
        ///     The amount Tendered.
        /// </param>
        /// <param name="openDrawer">
        ///     The open Drawer.
        /// </param>
        /// <param name="saleSubType">
        ///     The sale Sub Type.
        /// </param>
        /// <returns>
        ///     The <see cref="ReturnCode" />.
        /// </returns>
        [OperationContract]
        ReturnCode Sale(string TransId, string cashierId, decimal saleAmount, decimal amountTendered, bool openDrawer, string saleSubType, DateTime createdDateTime);

        /// <summary>
        /// Unlike NoSale, NonSale and Sale, this operation takes openDrawer directly from the
        /// client's caller.
        /// </summary>
        [OperationContract]
        ReturnCode PaidOut(string transId, string cashierId, decimal saleAmount, decimal amountTendered, bool openDrawer, string saleSubType, DateTime eventDateTime);

        /// <summary>
        ///     Initiates a tare on the notes present in the bag catcher
        /// </summary>
        /// <param name="cashierId">The cashier logged onto the workstation</param>
        /// <returns>ReturnCode <see cref="ReturnCode"/></returns>
        [OperationContract]
        ReturnCode InitiateTare(string cashierId);

        /// <summary>
        ///     Completes the process of tare on the notes present in the bag catcher
        /// </summary>
        /// <param name="cashierId">The cashier logged onto the workstation</param>
        /// <param name="noteOnly">
        ///     True to tare only notes (avoid possibility to tare coins also, for bill denominated currency as EUR)
        /// </param>
        /// <returns>ReturnCode <see cref="ReturnCode"/></returns>
        [OperationContract]
        ReturnCode CompleteTare(string cashierId, bool noteOnly);

        /// <summary>
        ///     Seals the lift bag in the safe
        /// </summary>
        /// <param name="cashierId">The cashier logged onto the workstation</param>
        /// <returns>ReturnCode <see cref="ReturnCode"/></returns>
        [OperationContract]
        ReturnCode SafeSealBag(string cashierId);

        /// <summary>
        ///     Validates a note in the safe.
        /// </summary>
        /// <param name="cashierId">The cashier currently logged onto the workstation.</param>
        /// <returns>ReturnCode <see cref="ReturnCode"/></returns>
        [OperationContract]
        ReturnCode SafeValidateNote(string cashierId);

        /// <summary>
        /// Because this operation has an out parameter, the client calls it through its own retry
        /// loop rather than through CallMethod.
        /// </summary>
        [OperationContract]
        ReturnCode SafeNoteQuantity(string cashierId, out long quantity);

        [OperationContract]
        ReturnCode ConfigureLane(string storeName, string posId, string laneId);

        [OperationContract]
        ReturnCode GetCurrentTotal(out decimal totalValue);

        [OperationContract]
        ReturnCode GetCurrentBagTotal(out decimal totalValue);

        #endregion
    }

    #region enums

    /// <summary>
    /// The values are serialized by name through EnumMember. Undetermined is 0, and the rest follow
    /// in order from 1, so new members should be added at the end.
    /// </summary>
    [DataContract]
    public enum ReturnCode
    {
        [EnumMember]
        Undetermined = 0,
        [EnumMember]
        Success,
        [EnumMember]
        TimeOut,
        [EnumMember]
        DrawerUnavailable,
        [EnumMember]
        InvalidParameter,
        [EnumMember]
        SafeUnavailable,
        [EnumMember]
        InvalidNote,
        [EnumMember]
        DrawerIsClosed,
        [EnumMember]
        SealUnavailable,
        [EnumMember]
        CouldNotConfigureLane,
        [EnumMember]
        LaneIdAlreadySet
    }

    /// <summary>
    /// The numbers are explicit and grouped. NoSale and NoSaleAuto follow Sale as 201 and 202, so a
    /// new value must not reuse a number already taken.
    /// </summary>
    [DataContract]
    public enum SaleType
    {
        // CASH IN/OUT
        [EnumMember]
        [System.ComponentModel.Description("Cash Back")]
        CashBack = 10,
        [System.ComponentModel.Description("Refund")]
        [EnumMember]
        Refund = 11,
        [System.ComponentModel.Description("Paid In")]
        [EnumMember]
        PaidIn = 12,
        [EnumMember]
        [System.ComponentModel.Description("Paid Out")]
        PaidOut = 13,

        // TARE
        [EnumMember]
        [System.ComponentModel.Description("Lift")]
        Lift = 2,
        [EnumMember]
        [System.ComponentModel.Description("Replenishment")]
        Replenishment = 3,

        // TRANSACTIONS
        [EnumMember]
        [System.ComponentModel.Description("Sale")]
        Sale = 200,
        [EnumMember]
        [System.ComponentModel.Description("No Sale")]
        NoSale,
        [EnumMember]
        [System.ComponentModel.Description("No Sale Auto")]
        NoSaleAuto
    }

    #endregion enums
}
