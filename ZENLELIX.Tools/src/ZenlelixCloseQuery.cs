/*
 * Event argument types that carry results from an event's raiser to its handlers: a close
 * response, the transaction number and response code of a forwarded message, and a success flag
 * for a window-state change.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ZENLELIX.Tools {
    public class ZenlelixCloseQueryEventArgs : EventArgs {
        #region Fields
        /// <summary>
        /// Public and not readonly, so handlers can replace the response after construction.
        /// </summary>
        public IPCCloseResponse closeResponse;

        #endregion Fields

        #region Constructor
        public ZenlelixCloseQueryEventArgs(IPCCloseResponse closeResponse)
        {
            this.closeResponse = closeResponse;
        }
        #endregion Constructor
    }

    public class ZenlelixForwardMessageResponseEventArgs : EventArgs {
        public readonly int transNo;
        public readonly int respCode;

        public ZenlelixForwardMessageResponseEventArgs(int transNo, int respCode)
        {
            this.transNo = transNo;
            this.respCode = respCode;
        }
    }

    public class ZenlelixSetWindowStateEvent : EventArgs
    {
        public bool success;
        /// <summary>
        /// The ref value is only copied in; later changes to success do not reach the caller's
        /// variable.
        /// </summary>
        public ZenlelixSetWindowStateEvent(ref bool success)
        {
            this.success = success;
        }
    }
}
