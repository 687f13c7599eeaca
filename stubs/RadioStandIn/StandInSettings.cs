// Part of the radio stand-in (a plain stand-in for the radio device, which cannot be had here).
using System;
using System.Collections.Generic;

namespace RadioStandIn
{
    /// <summary>
    /// Address and ports the stand-in uses, from `name=value` arguments; the address is this machine's
    /// loopback unless an argument names another.
    /// </summary>
    public class StandInSettings
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static StandInSettings Parse(string[] args)
        {
            var settings = new StandInSettings();
            foreach (string arg in args)
            {
                int split = arg.IndexOf('=');
                if (split > 0)
                {
                    settings.values[arg.Substring(0, split)] = arg.Substring(split + 1);
                }
            }
            return settings;
        }

        public string Address
        {
            get { return Get("address", "127.0.0.1"); }
        }

        public string Get(string name, string defaultValue)
        {
            string value;
            return values.TryGetValue(name, out value) ? value : defaultValue;
        }

        public int GetInt(string name, int defaultValue)
        {
            return int.Parse(Get(name, defaultValue.ToString()));
        }

        public void Set(string name, object value)
        {
            values[name] = Convert.ToString(value);
        }
    }
}
