// Part of the radio stand-in (a plain stand-in for the radio device, which cannot be had here).
using System;

namespace RadioStandIn
{
    public static class Program
    {
        /// <summary>
        /// Runs the stand-in until standard input ends or a line is entered.
        /// </summary>
        public static void Main(string[] args)
        {
            StandInSettings settings = StandInSettings.Parse(args);
            if (settings.Get("pbbPort", null) == null)
            {
                // A PBB unit's remote-management port.
                settings.Set("pbbPort", 8443);
            }
            using (var radio = new StandInRadio(settings))
            {
                radio.Start();
                Console.WriteLine("radio stand-in running on " + radio.Settings.Address + "; press Enter to stop");
                if (radio.TetraSerial != null)
                {
                    Console.WriteLine("Tetra radio on serial port " + radio.TetraSerial.PortName);
                }
                Console.ReadLine();
            }
        }
    }
}
