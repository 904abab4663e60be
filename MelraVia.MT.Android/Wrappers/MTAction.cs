/*
 * Wraps a MelraViaAction in a Java.Lang.Object subclass, exposed through one get/set property, so
 * it can be passed to Android APIs that take Java objects.
 */
using MelraVia.MT.Entity;
using Java.Lang;

namespace MelraVia.MT.Android.Wrappers
{
    class MTAction : Object
    {
        #region Data Members

        private MelraViaAction _melraviaAction;

        #endregion

        #region Public Members

        public MelraViaAction MelraViaAction
        {
            get
            {
                return _melraviaAction;
            }
            set
            {
                this._melraviaAction = value;
            }
        }

        #endregion

    }
}
