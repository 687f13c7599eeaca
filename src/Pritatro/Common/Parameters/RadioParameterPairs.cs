using System.Collections.Generic;

namespace Pritatro.Common.Parameters
{
    /// <summary>
    /// Radio parameters by name. The caller names the parameters it wants and ReadRadioParameters
    /// fills in the values read from the radio.
    /// </summary>
    public class RadioParameterPairs : Dictionary<string, string>
    {
    }
}
