using System;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The input of CHANGE_DMS_ACCESS_CODE: the new DMS access code and the code it replaces.
    /// </summary>
    [Serializable]
    public class ATChangeDMSCodeInfo
    {
        public string AccessCode { get; set; }

        public string DefaultAccessCode { get; set; }
    }
}
