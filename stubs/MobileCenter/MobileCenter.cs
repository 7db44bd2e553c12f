// Stand-in for the Mobile Center SDK, which no registry serves: it only writes each start and
// each tracked event, with its properties, to standard output.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Azure.Mobile
{
    public static class MobileCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            Console.WriteLine($"MobileCenter started: {string.Join(", ", services.Select(s => s.Name))}");
        }
    }
}

namespace Microsoft.Azure.Mobile.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var details = properties == null ? string.Empty : string.Concat(properties.Select(p => $" {p.Key}={p.Value}"));
            Console.WriteLine($"Event: {name}{details}");
        }
    }
}

namespace Microsoft.Azure.Mobile.Crashes
{
    public static class Crashes
    {
    }
}
