using System;
using System.Runtime.Serialization;

namespace Pritatro.Common.Communication.TetraUtility
{
    [Serializable()]
    public sealed class CCustomException : System.Exception
    {
        #region Data Members

        public const string UnAssignedCode = "ST0000";
        public const string ErrorUnAssigned00000 = UnAssignedCode + "_UnAssigned";
        private string errorID = String.Empty;
        private object tag; //for tag any user defined objects

        private const int ErrorIdPrefixLen = 2;

        /// <summary>
        /// -	indicates classification code of an error is an extend field that can be used to define new base components or sub components of IMW, 
        ///     such as TSDK material material, comm management module etc,.
        /// </summary>
        public const string PlatFormCode = "0";

        /// <summary>
        /// -	indicates classification code of an error defined for APP
        /// </summary>
        public const string AppCode = "1";

        #endregion

        #region Constructor

        #region  Normal Constructors

        public CCustomException()
        {
        }

        public CCustomException(string errorID)
        {
            this.ErrorID = errorID;
        }

        public CCustomException(string errorID, string message)
            : base(message)
        {
            this.ErrorID = errorID;
        }

        public CCustomException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }

        public CCustomException(string errorID, string message, System.Exception innerException)
            : base(message, innerException)
        {
            this.ErrorID = errorID;
        }

        public CCustomException(string errorID, string message, System.Exception innerException, object infoToAdd)
            : base(message, innerException)
        {
            this.ErrorID = errorID;
            // Tag is stored without inspection and may be null.
            this.tag = infoToAdd;
        }

        public CCustomException(string errorID, string message, object infoToAdd)
            : base(message)
        {
            this.ErrorID = errorID;
            this.tag = infoToAdd;
        }

        #endregion

        #region Serialization Constructor
        /// <summary>
        /// Serialization Constructor
        /// </summary>
        private CCustomException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        #endregion        

        #region Public Properties

        /// <summary>
        /// Get or set error ID, error ID contains both error number and error code
        /// For example, ST0001010
        /// </summary>
        public string ErrorID
        {
            get { return this.errorID; }
            set
            {
                this.errorID = value;

                // An ID that fails the check keeps its text but gains the unassigned prefix, so
                // null or "" becomes "ST0000" and "AB12" becomes "ST0000AB12". The result always
                // has at least six characters, so the section getters can index into it.
                if (!IsLegalErrorID(value))
                {
                    // error id is null or too short
                    this.errorID = UnAssignedCode + this.errorID;
                }
            }
        }

        public string ErrorNum
        {
            // This is the first six characters, "ST0001" for "ST0001010". It needs ErrorID to have
            // been set, because the field starts empty.
            get { return this.ErrorID.Substring(0, CodeLen); }
        }

        public string ErrorCode
        {
            get
            {
                // This is everything after the first six characters, "010" for "ST0001010", or ""
                // for an ID of exactly six characters.
                return this.errorID.Substring(CCustomException.CodeLen, this.errorID.Length - CCustomException.CodeLen);
            }
        }

        public static bool IsLegalErrorID(string errorID)
        {
            UInt32 i;
            // An ID is legal when it has at least six characters and characters 2 to 5 parse as an
            // unsigned number. For "ST0001010", "0001" is parsed; the first two characters are
            // never checked.
            if (errorID == null || errorID.Length < CCustomException.CodeLen || !UInt32.TryParse(errorID.Substring(ErrorIdPrefixLen, CodeLen - ErrorIdPrefixLen), out i))
            {
                // error id is null or too short
                return false;
            }
            return true;
        }

        public static string GetErrorCode(string errorID)
        {
            if (IsLegalErrorID(errorID))
            {
                // This returns the six-character number part; an illegal ID gives the bare
                // unassigned code instead.
                return errorID.Substring(0, CodeLen);
            }

            return UnAssignedCode;
        }

        public char PlatFormSection
        {
            // get the 6th character from the right ErrorID value
            get { return this.ErrorID.ToCharArray()[this.ErrorID.Length - CodeLen]; }
        }

        public char ComponentSection
        {
            // get the 4th character from the right ErrorID value
            get { return this.ErrorID.ToCharArray()[this.ErrorID.Length - 4]; }
        }

        public string InitialSection
        {
            //get the 6th to 5th substring from the right ErrorID value
            get { return this.ErrorID.Substring(this.ErrorID.Length - CodeLen, 2); }
        }

        public string ErrorSection
        {
            // get the last 3 characters of the ErrorID value
            get { return this.ErrorID.Substring(this.ErrorID.Length - 3, 3); }
        }

        public object Tag
        {
            get { return this.tag; }
            set { this.tag = value; }
        }

        private static int CodeLen
        {
            get
            {
                // Six characters, the length of every error number.
                return UnAssignedCode.Length;
            }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Only the base Exception state is written, so ErrorID and Tag are not carried across
        /// serialization.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
        #endregion
    }
}
