#region Using Directives


#endregion

using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.IshHandler
{
    /// <summary>
    /// CurrentSession 应由Session Server的接口提供
    /// 为解耦Helpers而使用
    /// </summary>
    public interface ICpsOtapDifferentialSequenceHelperCallback
    {
        #region Methods

        /// <summary>
        /// Gets the device information.
        /// </summary>
        /// <returns></returns>
        DeviceInfo GetDeviceInfo();

        /// <summary>
        /// QueryRadioBatteryVoltage
        /// </summary>
        /// <returns></returns>
        bool IsLowBattery();

        #endregion

        #region Properties

        /// <summary>
        /// Gets the write otap differential progress indicator.
        /// </summary>
        /// <value>The write otap differential progress indicator.</value>
        IProgressIndicator Progress { get; }

        /// <summary>
        /// Gets the type of the connection.
        /// </summary>
        /// <value>The type of the connection.</value>
        ConnectionType ConnectionType { get; }

        #endregion
    }
}
