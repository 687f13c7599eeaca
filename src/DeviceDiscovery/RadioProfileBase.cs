/*
 * Common base for radio profiles. It stores location, device mode, vendor and product IDs and
 * radio type in plain backing fields, with device mode starting as Unknown. The two radio ID
 * properties throw unless a subclass overrides them.
 */
using System;

namespace Pritatro.Common.Communication.DeviceDiscovery
{
    public abstract class RadioProfileBase : IRadioProfile
    {
        private string _physicalLocation;
        private Pritatro.Common.Communication.CommonUtil.DeviceMode _deviceMode =
           Pritatro.Common.Communication.CommonUtil.DeviceMode.Unknown;
        private string _PID;
        private string _VID;
        private string _uniqueLocation;
        private RadioType _radioType;

        public string PhysicalLocation
        {
            get { return _physicalLocation; }
            set { _physicalLocation = value; }
        }

        public Pritatro.Common.Communication.CommonUtil.DeviceMode DeviceMode
        {
            get { return _deviceMode; }
            set { _deviceMode = value; }
        }

        public string PID
        {
            get { return _PID; }
            set { _PID = value; }
        }

        public string VID
        {
            get { return _VID; }
            set { _VID = value; }
        }

        public string UniqueLocation
        {
            get { return _uniqueLocation; }
            set { _uniqueLocation = value; }
        }

        public RadioType RadioType
        {
            get { return _radioType; }
            set { _radioType = value; }
        }

        // summary out the radioid for all radio type
        public virtual byte[] RadioId
        {
            get { throw new NotSupportedException(); }
            // This setter throws even in subclasses that override only the getter.
            set { throw new NotImplementedException(); }
        }

        public virtual string RadioIdString
        {
           get { throw new NotSupportedException(); }
        }
    }
}
