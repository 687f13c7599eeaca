/*
 * Connects hardware plug events from several detectors to the communication manager. Start stores
 * the family set, subscribes to each detector's attach and detach events and starts it; Stop
 * unsubscribes and stops them, with both guarded by one lock. On attach, the profiles go to the
 * device factory, each created device is added to the manager and DeviceChanged is raised per
 * device. On detach, DeviceChanged is raised first and each profile's radio ID is then removed.
 * AttachDevice and DetachDevice fake a plug message so that detectors handle it as real.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Common.Communication.Simulator;
using Force.DeepCloner;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;
using CommonCommunicationError;

namespace Pritatro.Common.Communication.CommunicationManager;

public class TorlalioDeviceDetector
{
    public event DeviceDiscovery.DeviceEventHandler? DeviceChanged;
    public event DeviceDiscovery.DeviceEventHandler? OrginalDeviceAttached;

    private readonly IEnumerable<IDeviceDetector> deviceDetectorList;
    private readonly object detectorLocker = new Object();

    private ProductFamily _deviceFamilySet;
    private readonly ICommunicationManager _communicationManager;
    private readonly TorlalioDeviceFactory _torlalioDeviceFactory;


    public TorlalioDeviceDetector(ICommunicationManager communicationManager, TorlalioDeviceFactory deviceFactory,
        IEnumerable<IDeviceDetector> deviceDetectors)
    {
        _communicationManager = communicationManager;
        _torlalioDeviceFactory = deviceFactory;
        this.deviceDetectorList = deviceDetectors;
    }

    public void Start(ProductFamily deviceFamilySet)
    {
        lock (this.detectorLocker)
        {
            this._deviceFamilySet = deviceFamilySet;
            // Handlers are attached before Start, so events raised while a detector starts are not
            // missed.
            foreach (IDeviceDetector detector in this.deviceDetectorList)
            {
                detector.deviceAttached += this.DeviceAttached;
                detector.deviceDetached += this.DeviceDetached;
                if (!detector.Start())
                {
                    // The throw stops the loop, so detectors later in the list are not subscribed
                    // or started.
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.DEVICE_DETECTOR_START_FAILED);
                }
            }
        }
    }

    public void Stop()
    {
        lock (this.detectorLocker)
        {
            foreach (IDeviceDetector detector in this.deviceDetectorList)
            {
                detector.deviceAttached -= this.DeviceAttached;
                detector.deviceDetached -= this.DeviceDetached;
                detector.Stop();
            }
        }
    }

    private void DeviceDetached(object? sender, DeviceMsgEventArgs e)
    {
        Trace.WriteLine("DeviceDetached: Received An Detaching Message!");

        DeviceChanged?.Invoke(this, e);


        foreach (IRadioProfile item in e.RadioInfoSet)
        {
            _communicationManager.RemoveDevice(item.RadioIdString);
        }
    }

    private void DeviceAttached(object? sender, DeviceMsgEventArgs e)
    {
        Trace.WriteLine("DeviceAttached: Received An Attaching Message!");

        // OrginalDeviceAttached receives the untouched arguments before any profile slot is
        // overwritten below.
        OrginalDeviceAttached?.Invoke(this, e);

        var radioProfileList = e.RadioInfoSet.OfType<IRadioProfile>().ToList();
        if (_torlalioDeviceFactory.CreateDevice(out var radios, radioProfileList))
        {
            if (radios != null)
            {
                for (int i = 0; i < radios.Count; i++)
                {
                    _communicationManager.AddDevice(radios[i]);
                    var rp = radioProfileList[0];
                    var rt = rp.RadioType;
                    // Slot i of the event's set is replaced with a deep copy of the created
                    // device's info, so DeviceChanged subscribers see the built DeviceInfo and
                    // cannot change the device's own copy. The same args object is raised once per
                    // radio.
                    e.RadioInfoSet[i] = radios[i].DeviceInfo.DeepClone();

                    DeviceChanged?.Invoke(this, e);
                }
            }
        }
        else
        {
            // One error line is written for each profile in the failed batch.
            foreach (var _ in radioProfileList)
            {
                TraceLogger.Instance.WriteError("TorlalioDeviceDetector::DeviceAttachedHandler Failed.");
            }
        }
    }

    public bool AttachDevice(IRadioProfile radioProf)
    {
        OriginalPnPMsg simulatedMsg = new()
        {
            m_DeviceAction = DevPnPAction.DEVICE_ATTACHED,
            sDeviceName = string.Empty,
            radioProfile = radioProf
        };

        // Any stops at the first detector that accepts the message, so at most one detector
        // handles it.
        return deviceDetectorList.Any(dd => dd.DeviceChanged(simulatedMsg));
    }

    public bool DetachDevice(IRadioProfile radioProf)
    {
        OriginalPnPMsg simulatedMsg = new()
        {
            m_DeviceAction = DevPnPAction.DeviceDetached,
            sDeviceName = string.Empty,
            radioProfile = radioProf
        };

        return deviceDetectorList.Any(dd => dd.DeviceChanged(simulatedMsg));
    }

    /// <summary>
    /// Delegates to the shared VirtualDeviceDetector instance and returns its list unchanged.
    /// </summary>
    public List<DeviceInfo> ScanVirtualDevices()
    {
        return SingletonBase<VirtualDeviceDetector>.Instance().ScanVirtualDevices();
    }

    /// <summary>
    /// Starts a Wi-Fi scan on the shared DNS-SD detector. Its results are returned by this call.
    /// </summary>
    internal void DetectWiFiDevices()
    {
        var wifiDetector = SingletonBase<DNSSDDetector>.Instance();
        wifiDetector.DetectAllWiFiDevices();
    }
}
