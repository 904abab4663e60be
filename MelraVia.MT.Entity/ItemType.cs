/*
 * Names an item type and its ItemCategories category; Item.IsGeneric reads Category, treating any
 * non-Serialized category as generic.
 */
using System;

namespace MelraVia.MT.Entity
{
    public class ItemType
    {
        private ItemCategories category;

        public int ID { get; set; }
        public String Name { get; set; }

        public ItemCategories Category
        {
        get { return this.category; }
        set { this.category = value; }
        }
        public override string ToString()
        {
            return this.Name;
        }
        /// <summary>
        /// Only ID is set, so Name stays null and Category holds the enum's default value.
        /// </summary>
        public static ItemType CreateInstance(int InstanceID)
        {
            return new ItemType { ID = InstanceID };
        }
    }
}
