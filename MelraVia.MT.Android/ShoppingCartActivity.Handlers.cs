using global::Android.Widget;

using MelraVia.MT.Entity;

namespace MelraVia.MT.Android
{
    public partial class ShoppingCartActivity
    {
        /// <summary>
        /// The remove button click event handler: the checked asset leaves the cart and the list.
        /// </summary>
        /// <param name="sender">The object calling the handler</param>
        /// <param name="e">Extra event info</param>
        private void RemoveButton_ClickHandler(object sender, System.EventArgs e)
        {
            if (cartList.CheckedItemPosition == ListView.InvalidPosition)
                return;

            Item item = ((ShoppingCartAdapter)cartList.Adapter).GetEntityItem(cartList.CheckedItemPosition);
            MTApp.Engine.ShoppingBag.RemoveItem(item);
            PopulateCart();
        }
    }
}
