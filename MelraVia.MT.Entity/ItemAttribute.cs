using System;

namespace MelraVia.MT.Entity
{
    /// <summary>
    /// this class is designed in this way to make it easy to use it in a binding scenario on WPF
    /// </summary>
    public class ItemAttribute
    {
        public int ID { get ; set ; }
        public string Name { get ; set ; } // this used to know the attribute and call webservice where it needs, should non have spaces and be lower case
        public string Title { get ; set; }
        public string Description { get; set; }
        public string Value {
            get
            {
                return _value;
            }
            set
            {
                // Assigning over null leaves IsDirty false, so a first load is not an edit. Any
                // later assignment sets it true, even an equal value. Example: null to "A" is
                // false, then "A" to "A" is true.
                IsDirty = ( _value != null);
                _value = value;
            }
        }

        private string _value = null;

        public bool IsLocal{get;set;}
        public bool IsDirty{get;set;}// flag attribute if it is dirty to know if this attribute is updated or not.
        public bool RequiredOnScan { get; set; }
        /// <summary>
        /// Define the input mask our user will use to place the item attribute in the input text component on screen
        /// </summary>
        public string InputMask { get; set; } 
        /// <summary>
        /// Defines the regular experession our item should have to be correctly entered
        /// </summary>
        public string RegularExpression { get; set; }

        public string Instruction { get;  set; }

        public override string ToString()
        {
            // Throws NullReferenceException while Name is null, as after CreateInstance.
            return Name.ToUpper() + " = " + Value;
        }
        public static ItemAttribute CreateInstance(int InstanceID)
        {
            ItemAttribute item = new ItemAttribute();
            item.ID = InstanceID;
            return item;
        }


        
    }
}
