/*
 * Exposes a caller-owned list of Election entries to an Android list widget, inflating a
 * CustomGeographyItem row for each and writing the entry's Name into its Text1 view.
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
	public class ElectionsAdapter : BaseAdapter<Election>
	{
		List <Election> items;
		Activity context;

		public ElectionsAdapter(Activity context, List<Election> items): base()
		{
			this.context = context;
			this.items = items;
		}

		public override long GetItemId(int position)
		{
			// The position serves as the row id, so ids change if the list is reordered.
			return position;
		}

		public Election GetElection( int position )
		{
			return items[ position ];
		}

		public override Election this[int position]
		{
			get { return items[position]; }
		}

		public override int Count
		{
			get { return items.Count; }
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			Election item = items[position];
			View view = convertView;
			// A recycled row is reused, and only its text is overwritten.
			if (view == null)
				view = context.LayoutInflater.Inflate(Resource.Layout.CustomGeographyItem, null);
			view.FindViewById<TextView>(Resource.Id.Text1).Text = item.Name;

			return view;
		}
	}
}
