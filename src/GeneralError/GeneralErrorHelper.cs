namespace GeneralError
{
    /// <summary>
    /// Argument checks that throw a GeneralException.
    /// </summary>
    public static class GeneralErrorHelper
    {
        /// <summary>
        /// Throws a GeneralException with the given code (ParameterIsNull if none is given) when
        /// the parameter is null.
        /// </summary>
        public static void CheckIfParameterIsNull(object parameter, GeneralErrorCode errorCode = GeneralErrorCode.ParameterIsNull)
        {
            if (parameter == null)
            {
                throw new GeneralException(errorCode);
            }
        }
    }
}
