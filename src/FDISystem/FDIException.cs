using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;

namespace FDISystem
{
  /// <summary>
  /// ISerializable is implemented so the error code survives a round trip together with the base
  /// Exception state.
  /// </summary>
  [Serializable]
  public sealed class FDIException : Exception, ISerializable
  {
    /// <summary>
    /// Constructs an instance by using the specified serialization information and streaming context.
    /// </summary>
    /// <param name="info">Serialization information.</param>
    /// <param name="context">Streaming context.</param>
    private FDIException(SerializationInfo info, StreamingContext context): 
      base(info, context)
    {
      // The code is read back as Int32 under the same name GetObjectData writes. Renaming
      // ErrorCodeSerializedName or changing the stored type breaks deserialization of data already
      // written.
      _errorCode = (FDIErrorCodes)info.GetInt32(ErrorCodeSerializedName);
    }

    /// <summary>Constructs an instance of the class using the specified error code and error message.</summary>
    /// <param name="errorCode">FDI error codes.</param>
    /// <param name="errorMessage">Error message string.</param>
    public FDIException(FDIErrorCodes errorCode, string errorMessage)
      : base(errorMessage)
    {
      _errorCode = errorCode;
    }

    /// <summary>Constructs an instance of the class using the specified error code.</summary>
    /// <param name="errorCode">FDI error codes.</param>
    public FDIException(FDIErrorCodes errorCode)
      : base()
    {
      _errorCode = errorCode;
    }
    
    /// <summary>Constructs an instance of the class using the specified inner exception and error message.</summary>
    /// <param name="message">Error message string.</param>
    /// <param name="innerException">Inner exception object.</param>
    public FDIException(string message, Exception innerException): 
      base(message, innerException)
    {
      // With no code given, the exception reports Failure.
      _errorCode = FDIErrorCodes.Failure;
    }   

    /// <summary>Constructs an instance of the class using the specified error message.</summary>
    /// <param name="message">Error message string.</param>
    public FDIException(string message)
      : base(message)
    {
      _errorCode = FDIErrorCodes.Failure;
    }

    /// <summary>Constructs an instance of the class.</summary>
    public FDIException()
      : base ()
    {
      _errorCode = FDIErrorCodes.Failure;
    }

    /// <summary>
    /// Gets the FDI error code identifying this exception.
    /// </summary>    
    public FDIErrorCodes ErrorCode { get { return _errorCode; } }

    /// <summary>
    /// Converts the specified FDI error code into a well formatted custom exception error code.
    /// </summary>
    /// <param name="errorCode"></param>
    /// <returns>Sample custom error code: "RD4096_FDI_AUTHNFL"</returns>
    /// <remarks>A well formatted FDI custom error code is constructed in the following order of sections:
    ///   1) "RD4", 2)"000" represents a service profiles IDs, 3) "_", 4) "FDI" represents component ID, 5) "_", and 6) "AUTHN" the cause of exception. </remarks>
    public static string GetCustomErrorCode(FDIErrorCodes errorCode)
    {
      //Assemble the rest of custom error code sections in the following order:
      //    "000" represents a service profiles IDs,
      //    "_", "_", FDI_COMPONENT_CODE. 
      StringBuilder strCustomExcepCode = new StringBuilder(6);

      //Assemble certification ID section in the following order: "RD4", "000".
      strCustomExcepCode.AppendFormat(CultureInfo.InvariantCulture, FDI_ERRORID_PREFIX);
      // None has no cause to report. In release builds it falls through to name splitting like any
      // other value.
      Debug.Assert(errorCode != FDIErrorCodes.None);

      //If error code is the FDI specific error code,
      if (errorCode == FDIErrorCodes.FDIError)
      {
        //Assume service profile type to be "998".
        strCustomExcepCode.AppendFormat(CultureInfo.InvariantCulture, ((int)CustomExceptionCode.FDIError).ToString("000"));

        // The FDI-specific path returns only the prefix and "998", with no component tag or cause
        // suffix.
        return strCustomExcepCode.ToString();
      }

      //Split the error code into the names of its parts.
      string[] strOldErrorCodes = errorCode.ToString("G").Split(',');

      //Containing the most specific exception code, default to "InvalidErrorCode" if no cause in previous exception nodes.
      CustomExceptionCode finalExceptionCode = CustomExceptionCode.InvalidErrorCode;

      //Set the most specific exception code to the latest element in the list that has a valid match in 
      //enumeration type CustomExceptionCode.
      for (int i = 0; i < strOldErrorCodes.Length; i++)
      {
        // Flag names from ToString("G") are separated by ", ", so every part after the first keeps
        // a leading space until it is trimmed.
        string errorId = strOldErrorCodes[i].Trim();
        // Every part name is expected to exist in CustomExceptionCode. In release builds an
        // unmatched part is skipped, and if none match the code stays InvalidErrorCode.
        Debug.Assert(Enum.IsDefined(typeof(CustomExceptionCode), errorId));

        if (Enum.IsDefined(typeof(CustomExceptionCode), errorId))
        {
          // The last matching part wins, so for a combined flag value the result depends on the
          // order in which ToString("G") lists the flag names.
          finalExceptionCode = (CustomExceptionCode)Enum.Parse(typeof(CustomExceptionCode), errorId);
        }
      }

      //Assemble certification ID section in the following order: "000"; service profile ID (3 digit, decimal).
      strCustomExcepCode.AppendFormat(CultureInfo.InvariantCulture, ((int)finalExceptionCode).ToString("000"));

      //Assemble the rest of the exception code string.
      strCustomExcepCode.AppendFormat(CultureInfo.InvariantCulture, "_{0}_{1}",
                                      FDI_COMPONENT_CODE, finalExceptionCode.ToString("G")); 

      return strCustomExcepCode.ToString();
    }

    /// <summary>
    /// Get default custom exception code for DotFxException instances.
    /// (To be used in default 2nd param of new instances).
    /// </summary>
    public static string DotFXExceptionCode
    {
      get
      {
        // Builds "RD4999_FDI_DotFXException" from the same prefix and component tag used by
        // GetCustomErrorCode, so both formats stay aligned.
        return FDI_ERRORID_PREFIX + 999.ToString("000") + "_" + FDI_COMPONENT_CODE + "_" +
                CustomExceptionCode.DotFXException.ToString("G");
      }
    }

    /// <summary>
    /// Serialization.
    /// Sets the SerializationInfo with information about the exception.
    /// </summary>
    /// <param name="info">Serialization information.</param>
    /// <param name="context">Streaming context.</param>
    /// <exception cref="System.Security.SecurityException">The caller does not have the required permission. </exception>
    /// <exception cref="ArgumentNullException"><paramref name="info"/> is null.</exception>
    [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
    public sealed override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      // The base call must come first so Message, InnerException and the stack trace are
      // serialized along with the code.
      base.GetObjectData(info, context);

      // The value is stored as an int, not as the enum, so the stream carries a plain number that
      // the deserializing constructor casts back.
      info.AddValue(ErrorCodeSerializedName, (int)_errorCode);
    }

    private FDIErrorCodes _errorCode;
        
    /// <summary>
    /// These are mutable static fields, so assigning to any of them changes every identifier built
    /// afterwards and the serialization key.
    /// </summary>
    private static string FDI_ERRORID_PREFIX = "RD4";
    private static string FDI_COMPONENT_CODE = "FDI";
    private static string ErrorCodeSerializedName = "FDIErrorCodes";
  }
}
