/*
 * A fragment with no behaviour beyond the base OnCreate; it adds no views or scanning logic.
 */
using Android.OS;
using ZXing.Mobile;
using Android.Views;
using Android.Widget;
using ZXing;

namespace MelraVia.MT.Android
{
	public class ZXingScannerFragment : global::Android.App.Fragment
	{
		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
		}
	}
}
