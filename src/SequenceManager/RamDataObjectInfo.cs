using System.Collections;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// Class representing a RAM Data Object Information 
    /// </summary>
    internal class RamDataObjectInfo
    {
        /// <summary>
        /// Values are set only through the public constructor, so instances cannot be changed from
        /// outside.
        /// </summary>
        private uint ramAddress;
        private int numBytes;
        private uint flashAddress;

        public uint RamAddress
        {
            get { return ramAddress; }
            private set { ramAddress = value; }
        }

        public int NumBytes
        {
            get { return numBytes; }
            private set { numBytes = value; }
        }

        public uint FlashAddress
        {
            get { return flashAddress; }
            private set { flashAddress = value; }
        }

        /// <summary>
        /// Constructor of a Ram Data Object Information
        /// </summary>
        private RamDataObjectInfo()
        {
            ramAddress = 0;
            numBytes = 0;
            flashAddress = 0;
        }

        /// <summary>
        /// Constructor of a Ram Data Object Information
        /// </summary>
        /// <param name="ramAddress">Address of Ram Data Object</param>
        /// <param name="numOfBytes">size of Ram Data Object</param>
        /// <param name="flashAddress">Flash address of Ram Data Object</param>
        public RamDataObjectInfo(uint ramAddress, int numOfBytes,uint flashAddress)
        {
            this.ramAddress = ramAddress;
            // This goes through the private setter, unlike the other two fields, with the same
            // effect.
            this.NumBytes = numOfBytes;
            this.flashAddress = flashAddress;
        }

        /// <summary>
        /// Convert ArrayList to uint array
        /// </summary>
        /// <param name="item">ArrayList item</param>
        /// <returns>unit array</returns>
        public static uint[] ConvertToUintArray(ArrayList item)
        {
            // Every element must be a boxed uint, otherwise ToArray throws InvalidCastException; a
            // boxed int fails as well. An empty list gives an empty array.
            return item.ToArray(typeof(uint)) as uint[];
        }

    }
}
