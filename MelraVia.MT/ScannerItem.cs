/*
 * Wraps an Item, settable only within the assembly, with a Scanned flag.
 */
using MelraVia.MT;
using MelraVia.MT.Entity;

namespace MelraVia.MT
{
    public class ScannerItem
    {
        internal Entity.Item itemReference;

        public bool Scanned { get; set; }
        public Entity.Item ScannedItem { get { return itemReference; } }
    }
}
