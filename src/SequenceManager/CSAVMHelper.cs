/*
 * Gives the IP address and port of each CSAVMType, worked out from a root IP, and the names of the
 * config files each type supports.
 */
using System.Net;
using System.Globalization;
using System.Collections.Generic;
using System;

namespace Pritatro.Common.Communication.SequenceManager
{
    public class CSAVMHelper
    {
        #region PROPERTIES
        /// <summary>
        /// Every VM type that GetVMConnectionDetails accepts is given this port.
        /// </summary>
        public const int PROVPORT = 35000;
        #endregion

        public static Array GetAllVMTypes()
        {
            return Enum.GetValues(typeof(CSAVMType));
        }

        /// <summary>
        /// Evaluates the VM_IP and VM_PORT for the supplied VM based on the supplied ROOT_IP
        /// </summary>
        public static void GetVMConnectionDetails(IPAddress rootIP, CSAVMType vmType, out IPAddress vmIP, out int vmPort)
        {
            // GetAddressBytes returns a byte array that is changed below, and only its last byte
            // is offset.
            byte[] VMIP = rootIP.GetAddressBytes();
            switch (vmType)
            {
                case CSAVMType.TC_IM:
                    vmIP = new IPAddress(VMIP);
                    vmPort = PROVPORT;
                    break;
                case CSAVMType.UEM:
                    VMIP[VMIP.Length-1] = (byte)(VMIP[VMIP.Length - 1] + 1);
                    vmIP = new IPAddress(VMIP);
                    vmPort = PROVPORT;
                    break;
                case CSAVMType.MNIS:
                    VMIP[VMIP.Length - 1] = (byte)(VMIP[VMIP.Length - 1] + 2);
                    vmIP = new IPAddress(VMIP);
                    vmPort = PROVPORT;
                    break;
              
                case CSAVMType.VM4:
                    VMIP[VMIP.Length - 1] = (byte)(VMIP[VMIP.Length - 1] + 4);
                    vmIP = new IPAddress(VMIP);
                    vmPort = PROVPORT;
                    break;

                default:
                    // Any CSAVMType value without a case here, and any undefined value, throws
                    // instead of returning an address.
                    throw new ArgumentOutOfRangeException("vmType", string.Format(CultureInfo.InvariantCulture, "Unable to generate VM URL. VM ID {0} is not valid.", vmType));
            }
        }

        public static List<string> GetSupportedConfigFiles(CSAVMType vmType)
        {
            // A new list is built on each call, so callers can change it freely.
            List<string> configFileList = new List<string>();           

            switch (vmType)
            {
                case CSAVMType.TC_IM:
                    configFileList.Add("TG");
                    configFileList.Add("SAC");
                    configFileList.Add("System");
                    configFileList.Add("License");
                    configFileList.Add("AdjSites");
                    configFileList.Add("SiteAnnounce");
                    break;
                case CSAVMType.MNIS:
                    configFileList.Add("MNIS");                    
                    break;
                // VM4, UEM and every other type get an empty list.
                case CSAVMType.VM4:
                    break;
                default:
                    break;
            }

            return configFileList;
        }

    }
}
