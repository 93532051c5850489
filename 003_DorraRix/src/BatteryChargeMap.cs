/*
 * Maps a reading onto one of seven fixed charge bands, which are kept in a static list in
 * declaration order. Each private constructor call appends its own instance to that list. Parse
 * returns the first band whose range holds the value, or UNKNOWN if none does.
 */
using System.Collections.Generic;

namespace DorraRix
{
    public sealed class BatteryChargeMap {
        public int index { get; set; }
        public string name { get; set; }
        public double min { get; set; }
        public double max { get; set; }

        private BatteryChargeMap(int index, string name, double min, double max) {
            this.index = index;
            this.name = name;
            this.min = min;
            this.max = max;
            myList.Add(this);
        }

        public static BatteryChargeMap Parse(double value) {
            foreach (BatteryChargeMap e in myList) {
                // Ranges include both ends and neighbouring bands share edges, so list order
                // breaks ties: 9.531 returns VERY_LOW and 12.6 returns HIGH.
                if (e.min < e.max)
                {
                    if (value >= e.min && value <= e.max) return e;
                }
                else if (e.max < e.min) {
                    if (value >= e.min) return e;
                }
            }

            // UNKNOWN has min equal to max, so neither branch ever matches it; it is reached only
            // here, for example for negative values.
            return UNKNOWN;
        }

        /// <summary>
        /// Static initializers run in text order, so this list must be declared above the band
        /// fields; otherwise the first constructor call adds to a null list and type initialization
        /// fails.
        /// </summary>
        private static List<BatteryChargeMap> myList = new List<BatteryChargeMap>();

        public static readonly BatteryChargeMap EMPTY = new BatteryChargeMap(1, "Empty", 0.0, 8.947);
        public static readonly BatteryChargeMap VERY_LOW = new BatteryChargeMap(2, "Very Low", 8.947, 9.531);
        public static readonly BatteryChargeMap LOW = new BatteryChargeMap(3, "Low", 9.531, 10.335);
        public static readonly BatteryChargeMap MEDIUM = new BatteryChargeMap(4, "Medium", 10.335, 11.723);
        public static readonly BatteryChargeMap HIGH = new BatteryChargeMap(5, "High", 11.723, 12.6);
        public static readonly BatteryChargeMap FULL = new BatteryChargeMap(6, "Full", 12.6, 0.0);
        public static readonly BatteryChargeMap UNKNOWN = new BatteryChargeMap(7, "Unknown", 0.0, 0.0);
    }
}
