using System.Collections.Generic;
using System.Threading;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// Tracks radios that can switch to storage mode, keyed by TEI, and spaces those switches in
    /// time.
    /// </summary>
    public class MassStorageSwitchInfo : System.IDisposable
    {
        private const int SwitchInterval = 5000;
        private bool _disposed;

        /// <summary>
        /// Add radio info, the flag is radio has been entered it's picomode. Could switch to Storage mode.
        /// </summary>
        /// <param name="info"></param>
        public void AddRadioForMassStorageSwitch(MassStorageSwitchItem info)
        {
            lock (accessLock)
            {
                // A radio added again replaces its previous entry. A null TEI throws from the
                // dictionary.
                if (_itemList.ContainsKey(info.TEI))
                {
                    _itemList.Remove(info.TEI);
                }
                _itemList.Add(info.TEI, info);
            }
        }

        /// <summary>
        /// Remove radio info for this TEI.
        /// </summary>
        /// <param name="tei"></param>
        public void RemoveRadioForMassStorageSwitch(string tei)
        {
            lock (accessLock)
            {
                if (_itemList.ContainsKey(tei))
                {
                    _itemList.Remove(tei);
                }
            }
        }

        /// <summary>
        /// Find the radio for mass storage switch info
        /// </summary>
        /// <param name="tei"></param>
        /// <returns>Could not find the information for this TEI will return NULL value</returns>
        public MassStorageSwitchItem FindMassStorageSwitchInfo(string tei)
        {
            lock (accessLock)
            {
                if (_itemList.ContainsKey(tei))
                {
                    return _itemList[tei];
                }
                return null;
            }
        }

        /// <summary>
        /// Find the radio for mass storage switch info by CpuID. Radio will not show CpuID and TEI same time, should find by CpuID if got event to remove mass storage.
        /// </summary>
        /// <param name="cpuID"></param>
        /// <returns></returns>
        public MassStorageSwitchItem FindMassStorageSwitchInfoByCpuID(string cpuID)
        {
            lock (accessLock)
            {
                // A linear scan that returns the first item with this CpuID. CpuID is searched
                // separately because a radio does not show its CpuID and TEI at the same time.
                foreach (KeyValuePair<string, MassStorageSwitchItem> item in _itemList)
                {
                    if (item.Value != null && item.Value.CpuID == cpuID)
                    {
                        return item.Value;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Find the radio for mass storage switch info by disk name.
        /// </summary>
        /// <param name="diskName"></param>
        /// <returns></returns>
        public MassStorageSwitchItem FindMassStorageSwitchInfoByDiskName(string diskName)
        {
            lock (accessLock)
            {
                foreach (KeyValuePair<string, MassStorageSwitchItem> item in _itemList)
                {
                    if (item.Value != null && item.Value.DiskName == diskName)
                    {
                        return item.Value;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Blocks until at least SwitchInterval ms have passed since the previous caller got
        /// through. The event starts signalled, so the first caller passes at once. Each pass
        /// consumes the signal, and a new thread sets it again after 5000 ms. waitLock lets only
        /// one caller wait on the event at a time.
        /// </summary>
        public void WaitForMassStorageSwitchTimer()
        {
            lock (waitLock)
            {
                _timerEvent.WaitOne();
                // A foreground thread keeps the process alive until its sleep ends and the event
                // is set.
                Thread t = new Thread(ResetEvent) {IsBackground = false};
                t.Start();
            }
        }

        private void ResetEvent()
        {
            Thread.Sleep(SwitchInterval);
            try
            {
                _timerEvent.Set();
            }
            catch (System.ObjectDisposedException)
            {
            }
        }

        private AutoResetEvent _timerEvent =
            new AutoResetEvent(true);

        private Dictionary<string, MassStorageSwitchItem> _itemList =
            new Dictionary<string, MassStorageSwitchItem>();

        private object accessLock = new object();

        private object waitLock = new object();

        #region IDisposeable
        public void Dispose()
        {
            Dispose(true);
            // Suppress finalization.
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Dispose can be called more than once. Only the first call closes the event.
            if (_disposed == true)
                return;
            try
            {
                if (disposing == true)
                {
                    // Dispose all managed resources.
                    if (_timerEvent != null)
                    {
                        _timerEvent.Close();
                    }
                }
            }
            finally
            {
                _disposed = true;
            }
        }

        #endregion
    }

    public class MassStorageSwitchItem
    {
        public MassStorageSwitchItem(string tei, string cpuID, string physicalLocation,
                                     string uniqueLocation, string comPath, string diskName)
        {
            TEI = tei;
            CpuID = cpuID;
            PhysicalLocation = physicalLocation;
            UniqueLocation = uniqueLocation;
            ComPortPath = comPath;
            DiskName = diskName;
        }

        public string TEI { get; set; }

        public string CpuID { get; set; }

        public string PhysicalLocation { get; set; }

        public string UniqueLocation { get; set; }

        public string ComPortPath { get; set; }

        public string DiskName { get; set; }
    }
}
