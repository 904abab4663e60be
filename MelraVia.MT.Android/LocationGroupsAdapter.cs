/*
 * Adapts a caller-owned list of LocationGroup entries for an Android list widget, reusing the
 * CustomGeographyItem row layout and showing each group's Name.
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
	public class LocationGroupsAdapter : BaseAdapter<LocationGroup>
	{
		/// <summary>
		/// Held by reference, so later edits the caller makes to the list are seen by Count and
		/// GetView.
		/// </summary>
		List <LocationGroup> items;
		Activity context;

		public LocationGroupsAdapter(Activity context, List<LocationGroup> items): base()
		{
			this.context = context;
			this.items = items;
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override LocationGroup this[int position]
		{
			get { return items[position]; }
		}

		public override int Count
		{
			get { return items.Count; }
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			LocationGroup item = items[position];
			View view = convertView;
			// A row is only inflated when no recycled row is offered.
			if (view == null)
				view = context.LayoutInflater.Inflate(Resource.Layout.CustomGeographyItem, null);
			view.FindViewById<TextView>(Resource.Id.Text1).Text = item.Name;

			return view;
		}
	}
}
