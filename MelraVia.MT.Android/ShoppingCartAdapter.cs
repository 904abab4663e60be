/*
 * Feeds a caller-owned list of Item entries to an Android list widget using the ShoppingCartItem
 * row layout; each row shows the item's STAG when present, otherwise its Name.
 */
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using MelraVia.MT.Entity;

namespace MelraVia.MT.Android
{
	public class ShoppingCartAdapter : BaseAdapter<Item>
	{
		List <Item> items;
		Activity context;

		public ShoppingCartAdapter(Activity context, List<Item> items): base()
		{
			this.context = context;
			this.items = items;
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		/// <summary>
		/// Same lookup as the indexer.
		/// </summary>
		public Item GetEntityItem(int position)
		{
			return items[position];
		}

		public override Item this[int position]
		{
			get { return items[position]; }
		}

		public override int Count
		{
			get { return items.Count; }
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			Item item = items[position];
			View view = convertView;
			if (view == null)
				view = context.LayoutInflater.Inflate(Resource.Layout.ShoppingCartItem, null);

			// Both branches write the same Text1 view, so a recycled row never keeps the previous
			// entry's label.
			if (!string.IsNullOrEmpty(item.STAG))
				view.FindViewById<TextView>(Resource.Id.Text1).Text = item.STAG;
			else
				view.FindViewById<TextView>(Resource.Id.Text1).Text = item.Name;

			return view;
		}
	}
}
