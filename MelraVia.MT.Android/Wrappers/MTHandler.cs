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
            int x = msg.What;
            if ((x == 0) && (alertDialog != null))
                if (alertDialog.IsShowing)
                    alertDialog.Dismiss();

        }
        #endregion
    }

}
