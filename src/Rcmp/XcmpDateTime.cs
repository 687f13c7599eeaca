/*
 * Sets the radio's date and time. The constructor splits a DateTime into the device's fields, and
 * BuildCommandMessage sends them in a fixed order. DecodeReplyMessage reads the same fields back
 * from fixed positions in the reply. Periodic update time and DST are never set by the
 * constructor, so they are sent as 0.
 */
using System;

namespace Pritatro.Common.Communication.Rcmp
{
    public class XcmpDateTime : RcmpBaseMessage
    {
        private byte m_Function;
        private byte m_PeriodicUpdateTime;
        private byte m_TimeSource;
        private ushort m_TimeMsec;
        private byte m_TimeSec;
        private byte m_TimeMin;
        private byte m_TimeHour;
        private byte m_DateDay;
        private byte m_DateMonth;
        private byte m_DateYear;
        private byte m_DateDst;
        private byte m_DateWeekDay;
        private ushort m_DateYearDay;
        private byte m_TimeZoneOffset;

        public XcmpDateTime(DateTime dt)
        {
            Opcode = (ushort)RcmpOpcode.XCMP_DATE_AND_TIME;

            // The UTC offset of the local machine's time zone at dt.
            TimeSpan offset = TimeZone.CurrentTimeZone.GetUtcOffset(dt);
            double timeZoneOffsetInMin = offset.TotalMinutes;

            m_Function = 0x01;
            m_TimeSource = 0x00;
            // The offset is counted in quarter hours: +5:30 is 330 minutes, giving 22.
            m_TimeZoneOffset = (byte)(timeZoneOffsetInMin / 15);

            m_DateYearDay = (ushort)dt.DayOfYear;

            // Sunday is 0, following the DayOfWeek enum.
            m_DateWeekDay = (byte)dt.DayOfWeek;
            // The year is stored as years since 1900, so 2024 becomes 124.
            int yr = dt.Year - 1900;
            m_DateYear = (byte)yr;
            m_DateMonth = (byte)dt.Month;
            // The month is zero-based on the wire, so March becomes 2.
            m_DateMonth--;
            m_DateDay = (byte)dt.Day;

            m_TimeHour = (byte)dt.Hour;
            m_TimeMin = (byte)dt.Minute;
            m_TimeSec = (byte)dt.Second;
            m_TimeMsec = (ushort)dt.Millisecond;
        }

        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            return RcmpCommon.ConstructBytes(buffer, offset, Opcode, m_Function,
                m_PeriodicUpdateTime, m_TimeSource, m_TimeMsec, m_TimeSec, m_TimeMin,
                m_TimeHour, m_DateDay, m_DateMonth, m_DateYear, m_DateDst, m_DateWeekDay,
                m_DateYearDay, m_TimeZoneOffset);
        }

        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            this.ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
            // The fields are read at fixed positions without checking length or ReplyResult.
            // Two-byte fields are little-endian.
            m_Function = replyBuffer[offset + 3];
            m_PeriodicUpdateTime = replyBuffer[offset + 4];
            m_TimeSource = replyBuffer[offset + 5];
            // Bytes 0xF4 0x01 give 500 ms.
            m_TimeMsec = (ushort)(replyBuffer[offset + 6] | replyBuffer[offset + 7] << 8);
            m_TimeSec = replyBuffer[offset + 8];
            m_TimeMin = replyBuffer[offset + 9];
            m_TimeHour = replyBuffer[offset + 10];
            m_DateDay = replyBuffer[offset + 11];
            m_DateMonth = replyBuffer[offset + 12];
            m_DateYear = replyBuffer[offset + 13];
            m_DateDst = replyBuffer[offset + 14];
            m_DateWeekDay = replyBuffer[offset + 15];
            m_DateYearDay = (ushort)(replyBuffer[offset + 16] | replyBuffer[offset + 17] << 8);
            m_TimeZoneOffset = replyBuffer[offset + 18];
        }
    }
}
