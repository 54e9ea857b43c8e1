/*
 * Receives notification calls from the device service over WCF and turns each one into a single
 * raise of CallbackEvents, tagged with the POSNotificationType member of the same name. The
 * message and the nullable amount are passed on unchanged, and the object holds no other state.
 */
namespace Calvivel.Store.PosApi
{
    using System;
    using System.ServiceModel;
    using System.Linq;

    /// <summary>
    /// Single mode lets PosApiManager host this one existing object through the ServiceHost
    /// constructor that takes an instance, so every incoming callback reaches the handlers attached
    /// to it.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    class PosApiCallback : IPosApiCallback
    {
        /// <summary>
        /// Each method raises this with a null-conditional call, so a notification is dropped when
        /// nothing is subscribed; PosApiManager.InitialiseEvents attaches its forwarder right after
        /// creating the object.
        /// </summary>
        public event CallbackEvents CallbackEvents;

        /// <summary>
        /// Every method follows this shape; adding an operation to IPosApiCallback needs a matching
        /// POSNotificationType member and a method like this one.
        /// </summary>
        public void ErrorGeneral(string message, decimal? amount)
        {
            CallbackEvents?.Invoke(POSNotificationType.ErrorGeneral, message, amount);
        }

        public void ErrorDrawer(string message, decimal? amount)
        {
            CallbackEvents?.Invoke(POSNotificationType.ErrorDrawer, message, amount);
        }

        public void ErrorSafe(string message, decimal? amount)
        {
            CallbackEvents?.Invoke(POSNotificationType.ErrorSafe, message, amount);
        }

        public void ErrorComms(string message, decimal? amount)
        {
            CallbackEvents?.Invoke(POSNotificationType.ErrorComms, message, amount);
        }

        public void TransactionShortWarning(string message, decimal? amount)
        {
            CallbackEvents?.Invoke(POSNotificationType.TransactionShortWarning, message, amount);
        }

        public void TransactionShortError(string message, decimal? amount)
        {
            CallbackEvents?.Invoke(POSNotificationType.TransactionShortError, message, amount);
        }

        public void TransactionOverWarning(string message, decimal? amount)
        {
            CallbackEvents?.Invoke(POSNotificationType.TransactionOverWarning, message, amount);
        }

        public void TransactionOverError(string message, decimal? amount)
        {
            CallbackEvents?.Invoke(POSNotificationType.TransactionOverError, message, amount);
        }

        public void SafeTotalWarning(string message, decimal? amount)
        {
            CallbackEvents?.Invoke(POSNotificationType.SafeTotalWarning, message, amount);
        }

        public void SafeTotalError(string message, decimal? amount)
        {
            CallbackEvents?.Invoke(POSNotificationType.SafeTotalError, message, amount);
        }

        public void DrawerCountEvent(string message, decimal? amount)
        {
            CallbackEvents?.Invoke(POSNotificationType.DrawerCountEvent, message, amount);
        }

        public void SafeCountEvent(string message, decimal? amount)
        {
            CallbackEvents?.Invoke(POSNotificationType.SafeCountEvent, message, amount);
        }

        public void TotalPositionEvent(string message, decimal? amount)
        {
            CallbackEvents?.Invoke(POSNotificationType.TotalPositionEvent, message, amount);
        }
    }
}
