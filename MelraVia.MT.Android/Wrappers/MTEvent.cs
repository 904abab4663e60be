/*
 * Wraps an Event entity in a Java.Lang.Object subclass, exposed through one get/set property, so
 * it can be passed to Android APIs that need Java objects.
 */
using MelraVia.MT.Entity;
using Java.Lang;

namespace MelraVia.MT.Android.Wrappers
{
    class MTEvent : Object
    {
        #region Data Members

        private Event _entityEvent;

        #endregion

        #region Public Methods

        public Event MelraViaEvent
        {
            get
            {
                return _entityEvent;
            }
            set
            {
                this._entityEvent = value;
            }
        }

        #endregion

    }
}
