using System;
using System.Collections.Generic;

namespace MelraVia.MT.Entity
{
    public class Item
    {
        public string Name { get; set; }
        public ItemType Type { get; set; }
        public List<ItemAttribute> Attributes { get; set; }





        public Item Parent { get; set; }
        public int ID { get; set; }
        /// <summary>
        /// An item is generic when its type is not serialized.
        /// </summary>
        public bool IsGeneric { get { return Type != null && Type.Category != ItemCategories.Serialized; } }
        public bool IsSeal { get; set; }
        /// <summary>
        ///  the id of item known to the server, This is helpful when we use generic items and we need to keep the same id and know that we are doing something to a onlner item
        /// </summary>
        public int CurrenLocationKnownToServer { get; private set; }
        public ItemGroup Group{get;set;}
        public String STAG { get; set; }
        public String Seal1 { get; set; }
        public string Seal2 { get; set; }
        public string Seal3 { get; set; }
        public string Seal4 { get; set; }

        public Status CurrentStatus { get; set; }

        public Location CurrentLocation { get; set; }

        public Location AssignedToLocation { get; set; }

        public int Level { get; set; }
        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Sets only ID. Attributes stays null until a list is assigned, and ToString returns null
        /// until Name is set.
        /// </summary>
        public static Item CreateInstance( int InstanceID)
        {
            return new Item() { ID = InstanceID  };
        }




        public bool Loaded { get; set; }
        /// <summary>
        /// A non-nullable DateTime, so it holds DateTime.MinValue until a scan time is assigned.
        /// </summary>
        public DateTime LastScan { get; set; }
        /// <summary>
        /// The date the item has been verified or null if it is not verified
        /// </summary>
        public DateTime VerifyDate { get; set; }
        /// <summary>
        ///  0 if it is unknown or not known to the choosen election
        /// </summary>
        public int HomeLocationID { get; set; }

        public int ElectionID { get; set; }
    }
}
