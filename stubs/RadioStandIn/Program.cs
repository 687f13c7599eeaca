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
            using (var radio = new StandInRadio(StandInSettings.Parse(args)))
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
