namespace CommonCommunicationError
{
    /// <summary>
    /// Checks that throw a CommonCommunicationException with the given code when they fail.
    /// </summary>
    public static class CommonCommunicationErrorHelper
    {
        /// <summary>
        /// Throws when the parameter is null.
        /// </summary>
        public static void CheckIfParameterIsNull(object parameter, CommonCommunicationErrorCode errorCode)
        {
            if (parameter == null)
            {
                throw new CommonCommunicationException(errorCode);
            }
        }

        /// <summary>
        /// Throws when the condition is true.
        /// </summary>
        public static void CheckIfParameterIsTrue(bool condition, CommonCommunicationErrorCode errorCode)
        {
            if (condition)
            {
                throw new CommonCommunicationException(errorCode);
            }
        }

        /// <summary>
        /// Throws when the condition is false.
        /// </summary>
        public static void CheckIfParameterIsFalse(bool condition, CommonCommunicationErrorCode errorCode)
        {
            if (!condition)
            {
                throw new CommonCommunicationException(errorCode);
            }
        }

        /// <summary>
        /// Throws when the value is zero.
        /// </summary>
        public static void CheckIfParameterIsZero(int value, CommonCommunicationErrorCode errorCode)
        {
            if (value == 0)
            {
                throw new CommonCommunicationException(errorCode);
            }
        }
    }
}
