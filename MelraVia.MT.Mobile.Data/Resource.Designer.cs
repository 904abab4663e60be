#pragma warning disable 1591

namespace MelraVia.MT.Mobile.Data
{
	/// <summary>
	///  The library's resources; the app gives them its ids at start (Resource.UpdateIdValues).
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource
	{
		public partial class String
		{
			public static int ApplicationName = 2130968576;

			public static int Hello = 2130968577;
		}
	}
}
