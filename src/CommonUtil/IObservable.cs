namespace Pritatro.Common.Communication.CommonUtil {

    /// <summary>
    /// Provided by observable class.
    /// </summary>
    public interface IObservable {
        #region Method
        /// <summary>
        /// Registers an IObserver to this observeable object.
        /// </summary>
        /// <param name="anObserver">[in] IObserver instance.</param>
        void Register(IObserver anObserver);

        /// <summary>
        /// Removes an IObserver from register list of observeable object.
        /// </summary>
        /// <param name="anObserver">[in] IObserver instance.</param>
        void UnRegister(IObserver anObserver);
        #endregion
    } 
}
