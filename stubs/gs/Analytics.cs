// Stand-in for the analytics service behind the gs SDK, which is not here: it prints each event with its params and
// keeps them in Tracked, which the host can read.
using System;
using System.Collections.Generic;

namespace gs {
    public static class GS {
        public static class Api {
            public static class Analytics {
                public static readonly List<(string eventId, IDictionary<string, object> prms)> Tracked = new List<(string, IDictionary<string, object>)>();

                public static void TrackEvent(string eventId, IDictionary<string, object> prms) {
                    Console.WriteLine("analytics: " + eventId + " " + JSON.Stringify(prms));
                    Tracked.Add((eventId, prms));
                }
            }
        }
    }
}
