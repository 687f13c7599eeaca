/*
 * Holds one S-record: its kind, start address, data byte count and data bytes, as plain get/set
 * properties that are not checked against each other. SRecord uses Length to index Data when
 * formatting and merging, so the two must agree.
 */
namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// One record in a s file.
    /// </summary>
    public class SRecordRow
    {
        //These are all Fileds of s file.
        ////RecordType          2
        private S19Type _rowType = S19Type.S_DATA;
        ////Address             4
        private uint _address = 0;
        ////DataLen             1
        private uint _length = 0;
        ////Data                256
        private byte[] _data = null;
        /// <summary>
        /// Upper bound on data bytes per row; SRecord rejects longer parsed rows and replaces
        /// requested row sizes at or above it.
        /// </summary>
        public const int Max_SRecord_Len = 256;
        /// <summary>
        /// Data bytes per row that SRecord uses when it is given no usable row size.
        /// </summary>
        public const uint Default_Max_SRecord_Len = 28;

        public SRecordRow()
        {
            _rowType = S19Type.S_DATA;
            _address = 0;
            _length = 0;
            _data = null;
        }

        public S19Type RowType
        {
            get { return _rowType; }
            set { _rowType = value; }
        }
        public uint Address
        {
            get { return _address; }
            set { _address = value; }
        }

        public uint Length
        {
            get { return _length; }
            set { _length = value; }
        }

        public byte[] Data
        {
            get { return _data; }
            set { _data = value; }
        }
    }

}
