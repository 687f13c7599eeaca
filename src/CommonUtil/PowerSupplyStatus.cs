namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// How a Tetra radio is powered, numbered as the battery charge state (bcs) of its battery
    /// status reply: 0 battery, 1 external charging, 2 external power, 3 full charging; any other
    /// bcs is UNKNOWN.
    /// </summary>
    public enum PowerSupplyStatus
    {
        BATTERY = 0,
        EXTCHARING = 1,
        EXTPOWER = 2,
        FULLCHARGING = 3,
        UNKNOWN = 4
    }
}
