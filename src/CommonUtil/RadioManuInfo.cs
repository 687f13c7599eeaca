using System;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The manufacturer information an AT-driven radio reports: manufacturer, model, software
    /// version (its characters 8 to 11 are the firmware release number), CPU ID and TEI.
    /// </summary>
    [Serializable]
    public class RadioManuInfo
    {
        public string manufacturer { get; set; }

        public string model { get; set; }

        public string swVer { get; set; }

        public string cpuID { get; set; }

        public string TEI { get; set; }
    }
}
