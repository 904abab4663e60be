/*
 * Contract for per-action flag processing: Clear starts an action, InspectControlFlags reads
 * control flags, the location setters feed the handlers, and Errors and Warnings collect their
 * messages.
 */
using System.Collections.Generic;
using MelraVia.MT.Entity;

namespace MelraVia.MT.BLL
{
    public interface IFlagProcessor
    {
        void Clear();
        List<string> Warnings { get;}
        List<string> Errors { get;}
        bool RequireLocationSelect { get;}
        Location SelectedLocation { set; }
        Location UserLocation { set; }
        bool RequireSeal1 { get;}
        bool LocationChanged { get;}
        bool RepeatActionFlag { get;}

        bool InspectControlFlags(MelraViaAction action);

        /// <summary>
        /// These three take a Level-sorted list and change it in place.
        /// </summary>
        bool HandleActionFlagsOnFinish(MelraViaAction action, List<Item> sortedItems);
        bool FinalizeIntegrity(MelraViaAction action, List<Item> sortedItems);
        bool HandleLazyLoadedItem(MelraViaAction action, List<Item> sortedItems);
    }
}
