using GeneralError;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// Argument checks shared by the pipes.
    /// </summary>
    public static class HandleErrors
    {
        /// <summary>
        /// Checks that array[start .. start + length) lies inside the array. A null array throws
        /// GeneralException(ParameterIsNull); a negative start or length, or a range past the end,
        /// throws GeneralException(ValueOutOfRange).
        /// </summary>
        public static void ValidateArrayStartLength<T>(T[] array, int start, int length)
        {
            if (array == null)
            {
                throw new GeneralException(GeneralErrorCode.ParameterIsNull);
            }

            if (start < 0 || length < 0 || start > array.Length - length)
            {
                throw new GeneralException(GeneralErrorCode.ValueOutOfRange);
            }
        }
    }
}
