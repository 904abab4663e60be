/*
 * Holds an event's name and its EventActions value, shows the name as its text, and is created
 * through CreateInstance, which sets only the ID.
 */
using System;

namespace MelraVia.MT.Entity
{
    public class Event
    {
        private string eventName;
        private EventActions eventAction;

        public String Name
        {
            get { return eventName; }
            set { eventName = value;  }
        }



        public EventActions EventAction
        {
            get { return eventAction; }
            set { eventAction = value; }
        }

        /// <summary>
        /// Outside code can set ID, but only Event itself can read it back; DefaultActionID works
        /// the same way.
        /// </summary>
        public int ID { set; private get; }

        public int DefaultActionID { private get; set; }
        
        /// <summary>
        /// Returns null until Name has been set.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }

        public static Event CreateInstance( int InstanceID)
        {
            return new Event() { ID = InstanceID };
        }
    }
}
