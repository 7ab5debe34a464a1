// Stands in for Microsoft.AppCenter (AppCenter.Start, Analytics.TrackEvent, Crashes.TrackError): nothing is
// sent anywhere; calls are written to the console and recorded in the public static lists below.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static readonly List<Type> StartedServices = new List<Type>();

        public static void Start(string appSecret, params Type[] services)
        {
            lock (StartedServices)
            {
                StartedServices.AddRange(services);
            }
            Console.WriteLine("AppCenter started: " + string.Join(", ", services.Select(s => s.Name)));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static readonly List<(string Name, IDictionary<string, string> Properties)> Events =
            new List<(string Name, IDictionary<string, string> Properties)>();

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            lock (Events)
            {
                Events.Add((name, properties));
            }
            Console.WriteLine("Analytics event: " + name);
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static readonly List<(Exception Exception, IDictionary<string, string> Properties)> Errors =
            new List<(Exception Exception, IDictionary<string, string> Properties)>();

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            lock (Errors)
            {
                Errors.Add((exception, properties));
            }
            Console.WriteLine("Crashes error: " + exception);
        }
    }
}
