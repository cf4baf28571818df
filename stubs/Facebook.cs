// Stand-in for the Facebook SDK, which is not here: Init marks it initialized, and app events are printed.
using System;
using System.Collections.Generic;

public static class FB {
    public static bool IsInitialized { get; private set; }

    public static void Init() {
        IsInitialized = true;
    }

    public static class AppEvents {
        public static void LogEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null) {
            string line = "[facebook] " + logEvent + " " + valueToSum;
            if(parameters != null) {
                foreach(KeyValuePair<string, object> parameter in parameters) {
                    line += ", " + parameter.Key + ": " + parameter.Value;
                }
            }
            Console.WriteLine(line);
        }
    }
}
