// A stand-in for an Android device, not Android itself: it starts the app as Android does and
// follows the commands typed on standard input (see the README).
using System;
using System.Reflection;

namespace StandIn
{
    static class Program
    {
        static int Main()
        {
            return Device.Run(Assembly.Load("MelraVia.MT.Android"), Console.In, Console.Out);
        }
    }
}
