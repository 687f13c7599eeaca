/*
 * Picks the first registered device factory able to build radios for a set of hardware profiles.
 */
using System.Collections.Generic;
using System.Linq;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// Base Factory Class to instantiate TorlalioDevices objects
    /// All device Test Implementation must implement IDeviceFactory interface
    /// </summary>
    public class TorlalioDeviceFactory
    {
        private readonly IEnumerable<IDeviceFactory> _radioFactories;

        public TorlalioDeviceFactory(IEnumerable<IDeviceFactory> radioFactories)
        {
            _radioFactories = radioFactories;
        }

        public bool CreateDevice(out List<ITorlalioDevice> radioList, List<IRadioProfile> hwProfileList)
        {
            radioList = null;
            if (hwProfileList != null && hwProfileList.Count > 0)
            {
                // Only the first profile's PID chooses the factories; the other profiles are
                // passed on to the factory.
                var PID = hwProfileList[0].PID;
                var factories = _radioFactories.Where(factory => factory.IsSupport(PID));
                foreach (var factory in factories)
                {
                    // Factories are tried in registration order and the first success wins. On
                    // overall failure, radioList holds whatever the last factory tried wrote, or
                    // null if none ran.
                    if (factory.CreateRadios(out radioList, hwProfileList))
                        return true;
                }
            }
            return false;
        }
    }
}
