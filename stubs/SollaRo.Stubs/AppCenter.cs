// Stand-in for Microsoft.AppCenter, .Analytics and .Crashes, which no registry here serves: the
// members the app calls. Started services are kept; each analytics event is written as one line
// to the console, as long as Analytics was started.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static List<Type> StartedServices { get; } = new List<Type>();

        public static void Start(string appSecret, params Type[] services)
        {
            foreach (var service in services.Where(s => !StartedServices.Contains(s)))
                StartedServices.Add(service);
            Console.WriteLine("AppCenter started: " + string.Join(", ", StartedServices.Select(s => s.Name)));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (!AppCenter.StartedServices.Contains(typeof(Analytics)))
                return;
            var fields = properties == null ? "" : string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
            Console.WriteLine("Analytics: " + name + " {" + fields + "}");
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
    }
}
