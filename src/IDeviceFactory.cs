/*
 * Declares a factory that reports supported product ids and builds devices from radio profiles.
 */
using System.Collections.Generic;

namespace Pritatro.Common.Communication
{
    public interface IDeviceFactory
    {
        string[] PIDList { get; set; }

        bool CreateRadios(out List<ITorlalioDevice> radioList, List<IRadioProfile> hwProfileList);

        bool IsSupport(string productId);
    }
}
