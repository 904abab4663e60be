// A stand-in for App Center's SDK (Microsoft.AppCenter), not App Center itself: it is not served
// here. Its three calls write to the device's logcat.
using System;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            Android.Util.Log.Info("AppCenter", "Start " + string.Join(", ", Array.ConvertAll(services, s => s.Name)));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name)
        {
            Android.Util.Log.Info("AppCenterAnalytics", name);
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception)
        {
            Android.Util.Log.Error("AppCenterCrashes", exception.ToString());
        }
    }
}
