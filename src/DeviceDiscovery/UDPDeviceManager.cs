using System.Collections.Generic;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.DeviceDiscovery
{
    /// <summary>
    /// The devices heard by the UDP detectors, one per sender address, and the pre-shared keys
    /// their announced password identifiers are looked up in.
    /// </summary>
    public class UDPDeviceManager
    {
        private static readonly UDPDeviceManager instance = new UDPDeviceManager();
        private readonly List<UDPRadioProfile> _profiles = new List<UDPRadioProfile>();

        private UDPDeviceManager()
        {
            Passwords = new List<AuthenticationInfo>();
        }

        public static UDPDeviceManager Instance
        {
            get { return instance; }
        }

        public List<AuthenticationInfo> Passwords { get; set; }

        /// <summary>
        /// Keeps the profile and returns true when no device is known at its address; a repeated
        /// announcement returns false.
        /// </summary>
        public bool AddProfile(UDPRadioProfile profile)
        {
            lock (_profiles)
            {
                if (_profiles.Exists(m => m.IPAddress == profile.IPAddress))
                {
                    return false;
                }
                _profiles.Add(profile);
                return true;
            }
        }

        /// <summary>
        /// Forgets the device and has the detector that heard it report it lost; the next
        /// announcement from its address attaches it again.
        /// </summary>
        public void DetachDevice(UDPRadioProfile profile)
        {
            if (profile != null && Remove(profile) && profile.HostDetector != null)
            {
                profile.HostDetector.OnDeviceRemove(profile);
            }
        }

        /// <summary>
        /// Forgets the device without reporting it; returns whether it was known.
        /// </summary>
        public bool Remove(UDPRadioProfile profile)
        {
            lock (_profiles)
            {
                return profile != null && _profiles.RemoveAll(m => m.IPAddress == profile.IPAddress) > 0;
            }
        }
    }
}
