using System;

namespace MelraVia.MT.Entity
{
    public class ItemType
    {
        private ItemCategories category;

        public int ID { get; set; }
        public String Name { get; set; }

        /// <summary>
        /// Write-only: with no getter, the stored category can't be read back outside this class.
        /// </summary>
        public ItemCategories Category
        {
        set { this.category = value; }
        }
        public override string ToString()
        {
            return this.Name;
        }
        public static ItemType CreateInstance(int InstanceID)
        {
            return new ItemType { ID = InstanceID };
        }
    }
}
