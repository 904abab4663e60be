/*
 * Supplies Location entries from a caller-owned list to an Android list widget, one
 * CustomGeographyItem row per entry showing its Name; GetLocation and the indexer return the same
 * element.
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
	public class LocationsAdapter : BaseAdapter<Location>
	{
		List <Location> items;
		Activity context;

		public LocationsAdapter(Activity context, List<Location> items): base()
		{
			this.context = context;
			this.items = items;
		}

		public override long GetItemId(int position)
		{
			// Row ids are positions, not values taken from the Location itself.
			return position;
		}

		public Location GetLocation( int position )
		{
			return items[ position ];
		}

		public override Location this[int position]
		{
			get { return items[position]; }
		}

		public override int Count
		{
			get { return items.Count; }
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// An out-of-range position throws from the list indexer.
			Location item = items[position];
			View view = convertView;
			if (view == null)
				view = context.LayoutInflater.Inflate(Resource.Layout.CustomGeographyItem, null);
			view.FindViewById<TextView>(Resource.Id.Text1).Text = item.Name;

			return view;
		}
	}
}
