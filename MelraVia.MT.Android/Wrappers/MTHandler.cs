/*
 * A Handler that dismisses the AlertDialog it was given when it receives a MESSAGE_DISMISS_DIALOG
 * message and the dialog is still showing; other messages, and a null dialog, are ignored. The
 * dismissal runs on the thread whose looper the handler is bound to.
 */
using Android.App;
using Android.OS;

namespace MelraVia.MT.Android.Wrappers
{
    class MTHandler : Handler
    {
        #region data-memembers

        private AlertDialog alertDialog;

        #endregion
        #region Date Constructors

        public MTHandler(AlertDialog ad)
        {
            alertDialog = ad;
        }


        #endregion

        #region Protected Methods

        public override void HandleMessage(Message msg)
        {
            if ((msg.What == Constants.MESSAGE_DISMISS_DIALOG) && (alertDialog != null))
                if (alertDialog.IsShowing)
                    alertDialog.Dismiss();

        }
        #endregion
    }

}
