using Pritatro.Common.Parameters;

namespace Pritatro.Common.Communication.Pba
{
    /// <summary>
    /// read all radio parameter
    /// </summary>
    public interface IRadioParamSupport
    {
        /// <summary>
        /// Fills the given pairs with values read from the radio.
        /// </summary>
        void ReadRadioParameters(RadioParameterPairs paramPairs);
    }
}
