/*
 * Describes one LDT radio and tracks from renewal times whether it is still alive. StartTimer
 * stamps the renewal time and marks the radio attached. CheckTimer compares elapsed seconds with
 * TTL: it queries DNSSDDetector.QueryDevices for the address once TTL has passed, and reports the
 * radio gone once TTL plus half of TTL has passed. timeToLive_Expired walks the same Attached,
 * Detaching, Detached sequence from a 120-second timer and raises detach at the end. RadioIdString
 * is the IMEI, so a profile without one has a null ID.
 */
using System;
using System.Timers;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.DeviceDiscovery
{
    public class LDTRadioProfile : RNDISRadioProfile, IDisposable
    {
        /// <summary>
        /// Renewal value meaning stopped. Because it is negative, any later CheckTimer sees a huge
        /// elapsed time and takes the detached branch.
        /// </summary>
        internal const long STOP = -1;
        public string IMEI { get; set; }
        public string PasswordId { get; set; }
        public string Password { get; set; }
        public string DomainName { get; set; }
        public LDTConnectMode ConnectMode { get; set; }

        public event detachDeviceEventHandler detach;

        public override string RadioIdString
        {
           get
           {
                return IMEI;
            }
        }

        public string AstroRadioIdString
        {
            get { return RadioIdString; }
        }

       private LDTRadioStatus status;
       public Timer TimeToLive
       {
          get
          {
             return timeToLive;
          }
          set
          {
             timeToLive = value;
          }
       }

        // second
        public uint TTL { get; set; }

        /// <summary>
        /// The interval is 120 * 1000 ms, which is 120 seconds. Dispose closes whichever timer
        /// TimeToLive currently holds.
        /// </summary>
        private Timer timeToLive = new Timer(120 * 1000);
        // unit: second
        public long LastRenewSeconds { get; set; }

        public void StartTimer()
        {
            LastRenewSeconds = DateTime2Seconds(DateTime.Now);
            status = LDTRadioStatus.Attached;
        }

        public void StopTimer()
        {
            LastRenewSeconds = STOP;
            status = LDTRadioStatus.Detached;
        }

        private long DateTime2Seconds(DateTime dt)
        {
            // Whole seconds counted from DateTime's tick origin, in local time because callers
            // pass DateTime.Now.
            return (long)(new TimeSpan(dt.Ticks)).TotalSeconds;
        }

        /// <summary>
        /// As an Elapsed handler: the first tick while Attached moves to Detaching and queries the
        /// address. The next tick, still Detaching, stops the timer and raises detach with null
        /// event args. Exceptions are logged, not rethrown.
        /// </summary>
        private void timeToLive_Expired(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (status == LDTRadioStatus.Attached)
                {
                    status = LDTRadioStatus.Detaching;
                    DNSSDDetector.QueryDevices(IPAddress);
                }
                else if (status == LDTRadioStatus.Detaching)
                {
                    timeToLive.Stop();
                    status = LDTRadioStatus.Detached;

                    if (detach != null)
                        detach(this, null);
                }
                else
                {
                    TraceLogger.Instance.WriteError("Unexpected error on wifi device detach.");
                }
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.WriteError("timeToLive_Expired: " + ex.Message);
            }
        }
        internal bool CheckTimer()
        {
            long current = DateTime2Seconds(DateTime.Now);

            // when ttl expired, query the device
            if ((current - LastRenewSeconds > TTL) && (status == LDTRadioStatus.Attached))
            {
                status = LDTRadioStatus.Detaching;
                DNSSDDetector.QueryDevices(IPAddress);
            }
            // when more than ttl + 50%, the device is treated as detached
            // in case of query failed (no response), the device will be ejected
            else if (current - LastRenewSeconds > TTL + TTL / 2)
            {
                StopTimer();
                return false;
            }

            return true;
        }

        public void SetIPAddress(string address)
        {
            IPAddress = address;
        }

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Members

        protected virtual void Dispose(bool disposing)
        {
           if (disposing)
           {
              timeToLive.Close();
           }
        }
       public delegate void detachDeviceEventHandler(object sender, EventArgs e);
    }
}
