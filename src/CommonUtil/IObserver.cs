namespace Pritatro.Common.Communication.CommonUtil {

    /// <summary>
	/// To be implemented by the observer class.
    /// </summary>
    public interface IObserver {
        #region Method
        /// <summary>
        /// Notified by observeable class.
        /// </summary>
        /// <param name="anObject">[in] Object notified.</param>
        void Notify(object anObject);
        #endregion
    }
}
