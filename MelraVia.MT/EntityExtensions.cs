/*
 * Returns true only when the action has the PopupTagValueIfRequiredOnScan flag, the item is
 * generic with a non-null attribute list, and at least one attribute is RequiredOnScan.
 */
using MelraVia.MT.Entity;

namespace MelraVia.MT
{
    public static class EntityExtensions
    {
        public static bool RequireAttributes(this Item item, MelraVia.MT.Entity.MelraViaAction action)
        {
            bool rv = false;

            if (MelraVia.MT.BLL.FlagProcessor.HasSpecialFlag(action, MelraVia.MT.BLL.FlagProcessor.SpecialFlags.PopupTagValueIfRequiredOnScan) && 
                item.Attributes != null && item.IsGeneric == true)
            {
                rv = item.Attributes.Find(ia => ia.RequiredOnScan) != null;                
            }

            return rv;
        }
    }
}
