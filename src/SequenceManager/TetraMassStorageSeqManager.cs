using Microsoft.Win32.SafeHandles;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.Communication.Pba;
using static Pritatro.Common.Communication.Pba.RadioImage;
using Pritatro.Common.Communication.TetraUtility;
using Pritatro.Common.CustomException;
using Pritatro.Common.LogUtility;
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Permissions;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;

namespace Pritatro.Common.Communication.SequenceManager
{
  /// <summary>
  /// Mass storage radio sequence manager class.
  /// This class deals with radio serial port communication.
  /// </summary>
  public class TetraMassStorageSeqManager : ICpsSequenceManager, ISequenceManager, IFwdl, IUpdatesMacAddress, IRadioParamSupport, IQueryRadioStatus, IIshBlockSupport, IDifferentialWritable, ILanguagePackSupport, ITetraSeqMgrSpecialOperation, IDisposable
  {
    /// <summary>
    /// Instance of the ProgressIndicator object that is passed from the UI.
    /// </summary>
    private IProgressIndicator _progressIndicator = null;

    /// <summary>
    /// COMM pipe reference
    /// </summary>
    private TetraCommPipe _transport = null;

    /// <summary>
    /// Radio profile of the radio connected to this sequence manager
    /// </summary>
    private TetraRadioProfile _radioProfile = null;

    /// <summary>
    /// Object to guard the access to all properties
    /// </summary>
    private object _propertyAccessLock = new object();

    /// <summary>
    /// The switch radio event for switch thread.
    /// </summary>
    private AutoResetEvent _radioResetEvent = null;

    /// <summary>
    ///  Save the device info from detection time.
    ///  Hold the device information discovered during the initial connection.
    /// </summary>
    private TetraDeviceInfo _devInfo = null;

    /// <summary>
    /// The switched radio mode
    /// </summary>
    private DeviceMode _switchedRadioMode = DeviceMode.Unknown;

    /// <summary>
    /// The switched radio type
    /// </summary>
    private TetraRadioType _switchedRadioType = TetraRadioType.Unknown;

    /// <summary>
    /// Object disposed indicator
    /// </summary>
    private bool _disposed = false;

    /// <summary>
    /// Constructor implementation
    /// </summary>
    /// <param name="transport"> CommunicationPipe object to connect with the radio</param>
    /// <param name="devInfo">Radio device info</param>
    public TetraMassStorageSeqManager(ICommunicationPipe transport, DeviceInfo devInfo)
    {
      // devInfo must be a TetraDeviceInfo. Any other type is stored as null, and later members
      // dereference _devInfo.
      _devInfo = devInfo as TetraDeviceInfo;
      _radioResetEvent = new AutoResetEvent(false);
    }

    /// <summary>
    /// Local password validation.
    /// </summary>
    /// <param name="password">The password.</param>
    /// <returns>The result of password check.</returns>
    public PasswordStatus ValidateLocalPassword(string password)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Query the radio update status
    /// 0:low level radio,no information
    /// 1:under updating
    /// 2:last update failed
    /// 3:unknown
    /// 4:update success and deploy is needed.
    /// 5:update success and activate is needed.
    /// 6:update success and no further process is needed.
    /// </summary>
    /// <returns>return the update status</returns>
    public byte QueryRadioUpdateStatus()
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Mass storage radio profile of the connected radio
    /// </summary>
    public TetraRadioProfile RadioProfile
    {
      get
      {
        lock (_propertyAccessLock)
        {
          return _radioProfile;
        }
      }
      set
      {
        lock (_propertyAccessLock)
        {
          _radioProfile = value;
        }
      }
    }

    /// <summary>
    /// COMM pipe reference
    /// </summary>
    public ICommunicationPipe Transport
    {
      get
      {
        lock (_propertyAccessLock)
        {
          return _transport;
        }
      }
    }

    /// <summary>
    /// Gets the property access lock object
    /// </summary>
    public object PropertyLock
    {
      get
      {
        // The same lock as the properties, so callers can group several property accesses under
        // one lock.
        return _propertyAccessLock;
      }
    }

    /// <summary>
    /// Mass storage radio device info holding the device identification
    /// </summary>
    public DeviceInfo DevInfo
    {
      get
      {
        return _devInfo;
      }
      set
      {
        // A value that is not a TetraDeviceInfo is stored as null.
        _devInfo = value as TetraDeviceInfo;
      }
    }

    /// <summary>
    /// Use for TEI operation  GetRadioInfo (Elvis use)
    /// </summary>
    public string TEI
    {
      get
      {
        lock (_propertyAccessLock)
        {
          // TEI is filled lazily from the profile's DeviceInstanceID. Since an empty value counts
          // as unset, it is looked up again on every read until one is found.
          if (string.IsNullOrEmpty(_devInfo.TEI))
          {
            if (!string.IsNullOrEmpty(RadioProfile.DeviceInstanceID))
            {
              _devInfo.TEI = RadioProfile.DeviceInstanceID;
            }
            else
            {
              //Set TEI to String.Empty, then get RadioInfo will be used
              _devInfo.TEI = string.Empty;
            }
          }
          return _devInfo.TEI;
        }
      }
      set
      {
        lock (_propertyAccessLock)
        {
          _devInfo.TEI = value;
        }
      }
    }

    /// <summary>
    /// Programming status update
    /// </summary>
    /// <param name="status">programming status</param>
    /// <param name="sessionID">session ID</param>
    /// <returns>success/failure</returns>
    public virtual bool UpdateProgrammingStatus(ProgrammingStatus status, ushort sessionID)
    {
      //Nothing to do in MS
      return true;
    }

    /// <summary>
    /// Used by the upper layer to set the progress indicator after construction of seq manager
    /// </summary>
    public IProgressIndicator ProgressIndicator
    {
      get
      {
        lock (_propertyAccessLock)
        {
          return _progressIndicator;
        }
      }
      set
      {
        lock (_propertyAccessLock)
        {
          _progressIndicator = value;
        }
      }
    }

    /// <summary>
    /// Gets or sets the device info.
    /// This device info will only change after write file operation to indicate
    /// to CM about the new device info (e.g. IMEI,TEI)
    /// </summary>
    public ExtendedDeviceInfo ExtendedDeviceInfo { get; set; }

    /// <summary>
    /// whether the current radio is capable of being differential written.
    /// </summary>
    public bool DifferentialWriteCapableRadio { get; set; }

    /// <summary>
    /// Open session by sending session status as opened
    /// </summary>
    /// <param name="sessionID">session ID</param>
    /// <param name="operation">radio operation</param>
    public void OpenSession(ushort sessionID, RadioOperation operation)
    {
    }

    /// <summary>
    /// Close session by sending Session status closed
    /// </summary>
    /// <param name="sessionId">Session ID</param>
    /// <param name="operation">Radio operation</param>
    /// <param name="pendingDeploy">indicates whether pending deploy is required</param>
    public void CloseSession(ushort sessionId, RadioOperation operation, bool pendingDeploy)
    {
    }

    /// <summary>
    /// does differential write supported.
    /// </summary>
    /// <param name="sessionID">Session id</param>
    /// <param name="operation">radio operation.</param>
    /// <returns><c>true</c> if [does differential write supported] [the specified session ID]; otherwise, <c>false</c>.</returns>
    public virtual bool DifferentialWriteSupported(ushort sessionID, RadioOperation operation)
    {
      return false;
    }

    /// <summary>
    /// Read current settings in the radio. MS and factory are not supported
    /// </summary>
    /// <param name="referencePba">PBA with the lists of blocks to read</param>
    /// <param name="sessionID">Session ID</param>
    /// <returns>PBA</returns>
    public PbaObject ReadDevice(PbaObject referencePba, ushort sessionID, List<ushort> skippedIshTypes = null)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Write this PBA to the Radio.
    /// </summary>
    /// <param name="writePBA">Pba to be written</param>
    /// <param name="sessionID">Session ID</param>
    /// <param name="pcrNewPassword">localPassword</param>
    /// <param name="hostedDepotOperation">indicates whether the current operation is hosted depot operation</param>
    /// <returns>PBA</returns>
    public PbaObject WriteDevice(PbaObject writePBA, ushort sessionID, string pcrNewPassword, bool hostedDepotOperation)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Get the device info of the radio, as initialized during connection from DevInfo.
    /// </summary>
    /// <returns>DeviceInfo</returns>
    public DeviceInfo ReadDeviceInfo()
    {
      //Since MS doesnt have cpuid information upon connection, get the info from device profile
      //This will be initialized during each radio attachment
      ConstructDeviceInfo();

      // Callers get the result of Clone, not _devInfo itself.
      return (_devInfo.Clone() as DeviceInfo);
    }

    /// <summary>
    /// Function to mass storage Radio
    /// </summary>
    /// <param name="mode">radio mode</param>
    /// <param name="tei">Radio tei</param>
    private void SwitchMassStorageRadio(DeviceMode mode, string tei)
    {
      // From mass storage only CLS and General are accepted as targets. Any other mode throws
      // before the profile is checked.
      if (mode != DeviceMode.CLS && mode != DeviceMode.General)
      {
        throw new CCustomException(CommRC.CommandNotSupported.ToString());
      }

      if (string.IsNullOrEmpty(RadioProfile.Path))
      {
        throw new CCustomException(CommRC.RadioProfilePathIsEmpty.ToString(), "Radio profile path is empty");
      }

      //get ms switch radio info by tei
      var msswitchinfo = TetraPnPMonitor.Instance.MsSwitchInfo.FindMassStorageSwitchInfo(TEI);
      // Switch info must already be registered under this TEI. Without it the radio is reported as
      // not being in mass-storage mode.
      if (msswitchinfo == null)
      {
        CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error("TetraMassStorageSeqManager.SwitchMassStorageRadio: Cannot find switch mode information");
        throw new CCustomException(CommRC.TheRadioShouldBeInMSMode.ToString());
      }

      //got the radio and tetraevent thread
      TetraPnPMonitor.Instance.MsSwitchInfo.WaitForMassStorageSwitchTimer();

      // This is the drive letter, e.g. "E" from "E:\". It is stored on the switch info before
      // ejecting.
      string drive = RadioProfile.Path.Substring(0, 1);
      msswitchinfo.DiskName = drive;

      // The eject drives the switch: the radio leaves and re-attaches in the new mode, and
      // Instance_DeviceChanged signals that re-attach.
      TetraUtil.EjectMassStorageDevice(drive, 10);
    }

    /// <summary>
    /// Switch the mode of the radio in discovery layer using RadioId as parameter
    /// </summary>
    /// <param name="mode">mode to switch to</param>
    public virtual void SwitchRadioMode(DeviceMode mode)
    {
      string beginperflabel = "TetraMassStorageSeqManager.SwitchMode";
      TransportLogger.WriteInfo((this.Profile as TetraRadioProfile).USBHubInstance, "TetraMassStorageSeqManager.SwitchMode()");
      TransportLogger.WriteInfo((this.Profile as TetraRadioProfile).USBHubInstance, "USB Location is " + this.Profile.PhysicalLocation);
      try
      {
        beginperflabel = string.Format("TetraMassStorageSeqManager.SwitchMode from mode {0} to mode {1}", Profile.DeviceMode, mode);
        LoggerUtil.SetTimeStampLabel(beginperflabel);

        // The handler is subscribed and the event reset before the eject. A re-attach arriving
        // during SwitchMassStorageRadio is then not missed, and a signal left over from an earlier
        // switch cannot end this wait early.
        TetraPnPMonitor.Instance.DeviceAttached += new EventHandler<TetraPnPMsgEventArgs>(Instance_DeviceChanged);
        _radioResetEvent.Reset();
        // Only a radio currently in MassStorage mode can be switched. Any other current mode
        // throws before anything is ejected.
        switch (Profile.DeviceMode)
        {
          case DeviceMode.MassStorage:
            SwitchMassStorageRadio(mode, this.TEI);
            break;
          default:
            throw new CCustomException(CommRC.CommandNotSupported.ToString());
        }

        //Reset radio (for mass storage radio to other mode, new device appears even if the radio is actually hot_reset)
        if (mode != DeviceMode.PowerOff)
        {
          // A timeout is only logged, not thrown, so the caller continues as if the switch
          // completed.
          WaitForRadioReset();
        }
      }
      catch (CCustomException exp)
      {
        TransportLogger.Error(exp, (this.Profile as TetraRadioProfile).USBHubInstance, exp.ErrorID);
        CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(exp, exp.ErrorID);
        throw;
      }
      catch (Exception ex)
      {
        TransportLogger.Error(ex, (this.Profile as TetraRadioProfile).USBHubInstance, "Generic exception");
        CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
        // CCustomException is rethrown unchanged. Anything else is wrapped as GenericError with
        // the original as the inner exception.
        throw new CCustomException(CommRC.GenericError.ToString(), "Generic exception", ex);
      }
      finally
      {
        // This runs on every path, including failures before the eject, so neither the switch
        // entry nor the handler outlives the call. Removing a new delegate instance works because
        // delegates compare equal by target and method.
        TetraPnPMonitor.Instance.MsSwitchInfo.RemoveRadioForMassStorageSwitch(TEI);
        TetraPnPMonitor.Instance.DeviceAttached -= new EventHandler<TetraPnPMsgEventArgs>(Instance_DeviceChanged);

        CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).Performance(beginperflabel, string.Empty);
        TransportLogger.WriteInfo((this.Profile as TetraRadioProfile).USBHubInstance, "Leave TetraMassStorageSeqManager.SwitchMode()");
        TransportLogger.WriteInfo((this.Profile as TetraRadioProfile).USBHubInstance, "USB Location is " + this.Profile.PhysicalLocation);
      }
    }

    /// <summary>
    /// Get the device info of the radio, as initialized during connection from DevInfo.
    /// </summary>
    /// <returns>DeviceInfo</returns>
    public ExtendedDeviceInfo ReadExtendedDeviceInfo()
    {
      ConstructDeviceInfo();

      return (_devInfo.Clone() as TetraDeviceInfo);
    }

    /// <summary>
    /// Read the specified blocks from the radio.
    /// </summary>
    /// <param name="blockList">Block names</param>
    /// <returns>PBA with requested block data</returns>
    public PbaObject ReadBlocks<T>(ICollection<T> blockList)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Reading Language packs.
    /// </summary>
    /// <returns>Language Pack Data</returns>
    public LanguagePackData ReadLanguagePacksInfo()
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Writing Language packs.
    /// </summary>
    /// <param name="langPackData">LanguagePackData</param>
    public void WriteLanguagePacks(LanguagePackData langPackData)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Deleting Language packs.
    /// </summary>
    /// <param name="langPackData">LanguagePackData</param>
    public void DeleteLanguagePacks(LanguagePackData langPackData)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Read the TTS Language packs from the radio.
    /// </summary>
    /// <returns>TTS Language pack data</returns>
    public LanguagePackData ReadTTSLanguagePacksInfo()
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// delete TTS Language packs.
    /// </summary>
    /// <param name="langPackData">LanguagePackData</param>
    public void DeleteTTSLanguagePacks(LanguagePackData langPackData)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Write TTS Language packs.
    /// </summary>
    /// <param name="langPackData">LanguagePackData</param>
    public void WriteTTSLanguagePacks(LanguagePackData langPackData)
    {
      throw new NotSupportedException();
    }
    /// <summary>
    /// Tetra radios take no capability files.
    /// </summary>
    public void EnableFeatures(FileItem capabilityFile)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Tetra radios carry no digital signature.
    /// </summary>
    public void UpdateDigitalSignature(ExtendedDeviceInfo extendedDeviceInfo)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Sending FPGA scand and image erase to destroy FPGA secured data
    /// </summary>
    /// <param name="fileType">FPGA file type</param>
    public void SendFPGAErase(UpdateFileType fileType)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Sending FPGA image "Reset" 
    /// </summary>
    /// <param name="fileType">FPGA file type</param>
    public void SendFPGAReset(UpdateFileType fileType)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Enable features
    /// </summary>
    /// <param name="fwVersion">Radio Firmware Version</param>
    /// <param name="serialNumber">Radio Serial Number</param>
    /// <param name="xmlHashInput">XMLHashInput</param>
    /// <param name="featureCodeIDs">Feature IDs</param>
    public void EnableFeature(string fwVersion, string serialNumber, string xmlHashInput, List<byte[]> featureCodeIDs)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Read HashInput from the radio
    /// </summary>
    /// <param name="validatePba">Binary referencePBA to validate against FDT for this tech type</param>
    /// <param name="blockList">Data Block list to be read from the radio</param>
    /// <returns>hashInput</returns>
    public string ReadHashInputAndValidate(PbaObject validatePba, List<DataBlockItem> blockList)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Update the radio MAC Address
    /// </summary>
    /// <param name="macAddress">MAC address in hex</param>
    public void UpdateMACAddress(byte[] macAddress)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Waiting for other operations to cancel 
    /// </summary>
    public void WaitForCancelReading()
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Calls the radio specific implementation to set the firmware configuration
    /// </summary>
    /// <param name="tg">Target Group</param>
    /// <param name="version">Version</param>
    /// <returns>FwDL configuration result</returns>
    public bool SetFWDLConfig(ushort tg, string version)
    {
      throw new CommonException(CommonErrorCode.FunctionNotImplemented);
    }

    #region ICpsSequenceManager Members

    /// <summary>
    /// put the radio in No Service mode
    /// For TorlalioTRBO radio : when the radio in this No Service mode, it is not registered on a conventional or trunked network. 
    /// Most radio features are disabled in this mode.
    /// </summary>
    /// <param name="mode">radio mode</param>
    public void SwitchModeNoWait(DeviceMode mode)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Method to perform the general operations on the radio
    /// </summary>
    /// <param name="commandCode">command</param>
    /// <param name="inputBuffer">commandSpecificData</param>
    /// <param name="outputBuffer">operation specific result</param>
    public virtual void GeneralOperation(TetraGeneralCommandCode commandCode,
                                         byte[] inputBuffer,
                                         out byte[] outputBuffer)
    {
      outputBuffer = null;
      try
      {
        switch (commandCode)
        {
          case TetraGeneralCommandCode.SwitchMode:
            // inputBuffer must hold a BinaryFormatter stream of the expected type. A wrong type
            // fails the cast and surfaces as GenericError.
            DeviceMode iMode = (DeviceMode)DeserializeBinary(inputBuffer);            
            this.SwitchModeNoWait(iMode);
            break;
          case TetraGeneralCommandCode.OpenPipe:
            OpenPipe();
            break;
          case TetraGeneralCommandCode.ClosePipe:
            ClosePipe();
            break;
          case TetraGeneralCommandCode.GetPictures:
            {
              PictureParameter param = (PictureParameter)DeserializeBinary(inputBuffer);
              int fileCount = 0;
              CollectPicturesFromRadio(param.FolderPath, param.ArchiveFile, param.bFlag, out fileCount);
              // The picture count goes back to the caller in serialized form.
              outputBuffer = SerializeBinary(fileCount);
            }
            break;
          case TetraGeneralCommandCode.PushPictures:
            {
              PictureParameter param = (PictureParameter)DeserializeBinary(inputBuffer);
              PushPicturesToRadio(param.FolderPath, param.ArchiveFile, param.bFlag);
            }
            break;
          default:
            throw new CCustomException(CommRC.CommandNotSupported.ToString());
        }
      }
      catch (CCustomException ex)
      {
        TransportLogger.Error(ex, RadioProfile.Path, ex.ErrorID);
        CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex, ex.ErrorID);

        throw;
      }
      catch (Exception ex)
      {
        TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
        CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");

        throw new CCustomException(CommRC.GenericError.ToString(), "Generic exception", ex);
      }
    }

    /// <summary>
    /// Write binary file
    /// </summary>
    /// <param name="swFilePath"> file name including path </param>
    /// <param name="bResetProgress"> whether to reset the progress bar to zero</param>
    public void WriteSoftware(String swFilePath, bool bResetProgress = true)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Reading radio firmware defined flash packs.
    /// </summary>
    /// <returns>radio firmware defined flash packs</returns>
    public LanguagePackData ReadRadioFirmwareDefinedFlashPacks()
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Read specific block of CP data
    /// </summary>
    /// <param name="blockID">Block Id</param>
    /// <param name="offset">Starting address of the data</param>
    /// <param name="size">Size to be read</param>
    /// <returns>CP data </returns>
    public byte[] ReadCPData(string blockID, uint offset, ushort size)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// is the LLP (Low level programming flag) on.
    /// </summary>
    /// <returns>True if LLP is on, false otherwise.</returns>
    public bool IsLLPAvailable()
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Turns off the radio from software
    /// </summary>
    /// <returns>True if the radio is turned off from software, false otherwise.</returns>
    public bool TurnOffRadio()
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Upgrade/downgrade the radio firmware
    /// </summary>
    /// <param name="pbaObject">binary PBA containing flash strap data</param>
    /// <param name="bResetProgress">Should the progress UI be show at 0 at the beginning of this progress</param>
    public void UpgradeFlashStrap(PbaObject pbaObject, bool bResetProgress = true)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// erase a range of radio's flash
    /// </summary>
    /// <param name="startAddress">start address to erase</param>
    /// <param name="size">range size</param>
    /// <param name="bForceErase">not check if it's md type before erase.</param>
    public void EraseRadioFromTo(uint startAddress, uint size, bool bForceErase = false)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Read radio memory image with progress update
    /// </summary>
    /// <param name="address">start address to read in format of 0x%08x</param>
    /// <param name="size">data size to read</param>
    /// <returns>image memory</returns>   
    public MemoryImage ReadImageWithProgressUpdate(string address, uint size)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Write an image to the radio
    /// </summary>
    /// <param name="image">the image to be written</param>
    /// <param name="status">progress status</param>
    /// <param name="bResetProgress">Should we reset the progress bar to zero when write image started</param>
    public void WriteImage(MemoryImage image, ProgressStatus status = ProgressStatus.RadioImageWrite, bool bResetProgress = false)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Gets FDT information from the Radio
    /// </summary>
    /// <param name="fdtType">FDT Type</param>
    /// <returns>FDT information</returns>
    public FDTInfo GetFdtInfo(FDTType fdtType)
    {
      throw new NotSupportedException();
    }
    #endregion

    /// <summary>
    /// Gets ID of the microprocessor/CPU used in the radio.
    /// </summary>
    public virtual string CpuID
    {
      get
      {
        lock (_propertyAccessLock)
        {
          // CpuID is filled lazily from the switch info, or empty if none is registered. It is
          // retried on later reads while empty. The nested TEI read takes the same lock again,
          // which Monitor allows on the same thread.
          if (string.IsNullOrEmpty(_devInfo.CpuID))
          {
            var item = TetraPnPMonitor.Instance.MsSwitchInfo.FindMassStorageSwitchInfo(TEI);
            _devInfo.CpuID = (item != null ? item.CpuID : string.Empty);
          }
          return _devInfo.CpuID;
        }
      }
      set
      {
        lock (_propertyAccessLock)
        {
          _devInfo.CpuID = value;
        }
      }
    }

    #region ISequenceMgr Members

    /// <summary>
    /// Gets or sets the radio profile
    /// </summary>
    public IRadioProfile Profile
    {
      get
      {
        lock (_propertyAccessLock)
        {
          return _radioProfile;
        }
      }
      set
      {
        lock (_propertyAccessLock)
        {
          // A profile that is not a TetraRadioProfile is stored as null.
          _radioProfile = value as TetraRadioProfile;
        }
      }
    }
    #endregion

    /// <summary>
    /// Invalidate all device info downloaded & initialized till now
    /// </summary>
    /// <param name="onlyCPInfo">Indicates whether to invalidate only CPInfo</param>
    public void Invalidate(bool onlyCPInfo)
    {
      lock (_propertyAccessLock)
      {
        // When only CP info is invalidated, HwID, CpuID and ARP are kept.
        if (!onlyCPInfo)
        {
          _devInfo.HwID = 0;
          _devInfo.CpuID = string.Empty;
          _devInfo.ARP = null;
        }

        _devInfo.TEI = string.Empty;                   
        _devInfo.ModelNumber = string.Empty;
        // -1 marks these as unknown after invalidation. ConstructDeviceInfo later sets them to 0.
        _devInfo.Issi = -1;
        _devInfo.HomeMCC = -1;
        _devInfo.HomeMNC = -1;
        _devInfo.CodeplugVersion = string.Empty;
        _devInfo.SoftwareVersion = string.Empty;
        _devInfo.PartionHealthState = -1;
        _devInfo.RpVerInfo = null;
      }
    }

    /// <summary>
    /// erase the radio
    /// </summary>
    /// <param name="sections">sections to be erased</param>
    public void EraseRadio(List<string> sections)
    {
      throw new NotSupportedException();
    }

    #region Private Functions

    /// <summary>
    /// Open the serial port to be used for communication
    /// </summary>
    protected void OpenPipe()
    {
      if (_transport != null)
      {
        _transport.OpenPort();
      }
    }

    /// <summary>
    /// Close the serial port once communication is over.
    /// </summary>
    protected void ClosePipe()
    {
      if (_transport != null)
      {
        _transport.ClosePort();
      }
    }

    /// <summary>
    /// Do SerializeBinary
    /// </summary>
    /// <param name="request">request to serialize</param>
    /// <returns>Serialized request</returns>
    protected byte[] SerializeBinary(object request)
    {
      byte[] buf = null;
      using (MemoryStream serializationStream = new MemoryStream())
      {
        BinaryFormatter carrier = new BinaryFormatter();
        carrier.Serialize(serializationStream, request);

        byte[] buf2 = serializationStream.GetBuffer();
        buf = new byte[buf2.Length];
        Array.Copy(buf2, buf, buf2.Length);

      }
      return buf;
    }

    /// <summary>
    /// Do deserializeBinary
    /// </summary>
    /// <param name="buf">buf to be deserialized</param>
    /// <returns></returns>

    protected object DeserializeBinary(byte[] buf)
    {
      object resp = null;

      using (MemoryStream stream = new MemoryStream(buf))
      {
        stream.Position = 0;
        BinaryFormatter binf = new BinaryFormatter();
        // The binder limits which types the stream may name. Any other type throws
        // SerializationException, which GeneralOperation reports as GenericError.
        binf.Binder = new AllowedTypesBinder();
        resp = binf.Deserialize(stream);
      }

      return resp;
    }

    /// <summary>
    /// Restricts deserialization to the command parameter types and simple values.
    /// </summary>
    private sealed class AllowedTypesBinder : SerializationBinder
    {
      /// <summary>
      /// Resolves only types of the parameter assembly, primitives and strings.
      /// </summary>
      /// <param name="assemblyName">assembly name</param>
      /// <param name="typeName">type name</param>
      /// <returns>the allowed type</returns>
      public override Type BindToType(string assemblyName, string typeName)
      {
        // With throwOnError false, an unresolvable name returns null and is then rejected below.
        Type type = Type.GetType(typeName + ", " + assemblyName, false);
        if (type != null &&
            (type.Assembly == typeof(PictureParameter).Assembly || type.IsPrimitive || type == typeof(string)))
        {
          return type;
        }

        throw new SerializationException("Type not allowed: " + typeName);
      }
    }

    #endregion Private Functions

    #region IDisposable

    /// <summary>
    /// Dispose the object.
    /// </summary>
    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Implement IDisposable.
    /// </summary>
    /// <param name="disposing">Type: Bool, True/False.</param>
    protected virtual void Dispose(bool disposing)
    {
      // Dispose and the finalizer share this path, and _disposed makes any second call a no-op.
      if (_disposed)
      {
        return;
      }
      
      if (_radioResetEvent != null)
      {
        _radioResetEvent.Dispose();
        _radioResetEvent = null;
      }

      _disposed = true;
    }

    /// <summary>
    /// To guarantee that the resources are cleaned up, have this method call Dispose() or Close()
    /// </summary>
    ~TetraMassStorageSeqManager()
    {
      Dispose(false);
    }
    #endregion

    #region Privates

    /// <summary>
    /// Handler for Device Change event
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">event argument</param>
    private void Instance_DeviceChanged(object sender, TetraPnPMsgEventArgs e)
    {
      // The monitor is a singleton, so events can still arrive after Dispose. They are ignored,
      // because the reset event is gone by then.
      if (_disposed)
      {
        return;
      }

      try
      {
        for (int i = 0; i < e.MsgList.Count; i++)
        {
          if (e.MsgList[i].RadioId == RadioProfile.RadioIdString)
          {
            // Mode and type are recorded for every message for this radio, even when the mode does
            // not release the wait.
            _switchedRadioMode = e.MsgList[i].DevMode;
            _switchedRadioType = e.MsgList[i].RadioType;

            // Only CLS, General or WUP release the waiting switch. Any other mode keeps
            // SwitchRadioMode waiting until timeout.
            if (e.MsgList[i].DevMode == DeviceMode.CLS ||
                e.MsgList[i].DevMode == DeviceMode.General ||
                e.MsgList[i].DevMode == DeviceMode.WUP)
            {
              _radioResetEvent.Set();
              break;
            }
          }
        }
      }
      catch (Exception ex)
      {
        TransportLogger.WriteInfo(this.RadioProfile.Path, "Exception in TetraMassStorageManager.Instance_DeviceChanged: " + ex.Message);
      }
    }

    /// <summary>
    /// Method to wait for radio reset
    /// </summary>
    private void WaitForRadioReset()
    {
      if (!_radioResetEvent.WaitOne(TetraCommConstants.RP_RESET_TIMEOUT, false))
      {
        TransportLogger.WriteInfo(this.RadioProfile.Path, "TetraMassStorageSeqManager.WaitForRadioReset: reset radio timed out");
        CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error("TetraMassStorageSeqManager.WaitForRadioReset: reset radio timed out");
      }
    }

    /// <summary>
    /// This function constructs device info from serial mode radio profile.
    /// </summary>
    private void ConstructDeviceInfo()
    {
      // Every call refreshes the identity fields from the current profile and resets the
      // radio-read fields to 0 or empty. An exception is logged and swallowed, leaving the fields
      // set so far.
      try
      {
        _devInfo.ConnectionInfo.Location = RadioProfile.Path;

        ////get the mode
        _devInfo.Location = RadioProfile.PhysicalLocation;
        _devInfo.DeviceMode = RadioProfile.DeviceMode;

        _devInfo.CompositeDeviceLocation = this.RadioProfile.UniqueLocation;

        _devInfo.ParentDevInstanceNum = RadioProfile.ParentDevInstanceNum;
        _devInfo.RadioType = RadioProfile.TetraRadioType;
        _devInfo.PID = RadioProfile.PID;
        _devInfo.VID = RadioProfile.VID;

        _devInfo.PreAttached = RadioProfile.PreAttached;
        _devInfo.DevInstanceNum = RadioProfile.DevInstanceNum;
        _devInfo.ParentDevInstanceNum = RadioProfile.ParentDevInstanceNum;
        _devInfo.ActiveTransRadioType = RadioProfile.PairedActiveRadioType;

        //this var is used for JAVA flashing. Java flashing need readdevice operation to get the correct info string
        _devInfo.CpuID = CpuID;
        RadioProfile.TetraUID = CpuID;

        // This overwrites any TEI set earlier through the property with the profile's
        // DeviceInstanceID.
        _devInfo.TEI = RadioProfile.DeviceInstanceID;
        _devInfo.UsbHubInstance = RadioProfile.USBHubInstance;
        _devInfo.UsbHubPortNumber = RadioProfile.USBHubPortNumber;

        _devInfo.CodeplugVersion = string.Empty;
        _devInfo.ModelNumber = string.Empty;
        _devInfo.SerialNumber = string.Empty;
        _devInfo.HomeMCC = 0;
        _devInfo.HomeMNC = 0;
        _devInfo.Issi = 0;

        _devInfo.SoftwareVersion = string.Empty;
        _devInfo.PartionHealthState = 0;
        
        _devInfo.HwID = 0;
        _devInfo.CpuType = string.Empty;
        _devInfo.FlashID = 0;
        _devInfo.FlashVID = 0;
        _devInfo.ModelNumber = string.Empty;
      }
      catch
      {
        TransportLogger.WriteInfo(RadioProfile.Path, "Error in constructDeviceInfo().");
      }
    }

    /// <summary>
    /// Update the Progress Indicator object with the current progress percentage
    /// </summary>
    /// <param name="percent">progress percentage</param>
    /// <param name="status">progress status</param>
    private void UpdateProgress(double percent, ProgressStatus status)
    {
      // Progress is dropped when no indicator has been set.
      if (_progressIndicator != null)
      {
        _progressIndicator.UpdateProgress(percent, status);
      }
    }

    /// <summary>
    /// Get pictures file from radio to local disk
    /// </summary>
    /// <param name="folderPath">The folder to be zipped</param>
    /// <param name="destFile">The target zip file</param>
    /// <param name="bDelete">Delete the file or not</param>
    /// <param name="fileCount">picture count</param>  
    private void CollectPicturesFromRadio(string folderPath, string destFile, bool bDelete, out int fileCount)
    {
      // Leading slashes are trimmed because Path.Combine returns a rooted second argument as is,
      // dropping the radio drive. For example, "E:\" with "\DCIM" gives "E:\DCIM".
      string path = Path.Combine(RadioProfile.Path, folderPath.TrimStart(new char[] { '\\', '/' }));
      FileStream fsOut = null;
      long jpgFileSize = 0;

      fileCount = 0;
      UpdateProgress(0, ProgressStatus.RadioImageRead);

      if (!Directory.Exists(path))
      {
        var errorResult = CommRC.RadioJpgFolderNotExist;
        throw new CCustomException(errorResult.ToString());
      }

      List<string> files = new List<string>();
      // Only the top folder is searched, and only for these two extensions. Subfolders are not
      // archived.
      string[] jpgFile = Directory.GetFiles(path, "*.jpg", SearchOption.TopDirectoryOnly);
      string[] jpegFile = Directory.GetFiles(path, "*.jpeg", SearchOption.TopDirectoryOnly);
      files.AddRange(jpgFile);
      files.AddRange(jpegFile);

      fileCount = files.Count;
      // With no pictures the method returns before destFile is touched. An older archive stays in
      // place and the caller gets 0.
      if (fileCount == 0) //no picture
      {
        return;
      }

      foreach (string file in files)
      {
        FileInfo fileInfo = new FileInfo(file);
        jpgFileSize = jpgFileSize + fileInfo.Length;
      }

      // The 1 GiB limit applies to the sum of all picture sizes, checked before anything is
      // written.
      if (jpgFileSize > 1024 * 1024 * 1024)
      {
        var errorResult = CommRC.RadioJpgFileTooLarge;
        throw new CCustomException(errorResult.ToString());
      }

      try
      {
        //if file exists, delete it.
        if (File.Exists(destFile))
        {
          // The archive is always rebuilt from scratch, never appended to.
          FileSystem.DeleteFileSafe(destFile, 3);
        }

        FileSystem.CreateDirectoryIfNotExist(Path.GetDirectoryName(destFile));

        fsOut = File.Create(destFile);

        int pictureProcessed = 0;

        using (ZipOutputStream zipStream = new ZipOutputStream(fsOut))
        {
          // The level is on the library's 0 (store) to 9 (maximum) scale.
          zipStream.SetLevel(5); //changed level to normal(5) from maximum compression(9)

          foreach (string file in files)
          {
            ZipEntry newEntry = new ZipEntry(Path.GetFileName(file));
            // Entries carry the time of archiving, not the picture's own file time.
            newEntry.DateTime = DateTime.Now;

            zipStream.PutNextEntry(newEntry);

            int count = 0;
            byte[] buffer = new byte[2 * 1024 * 1024];

            using (FileStream fileInStream = File.OpenRead(file))
            {
              newEntry.Size = fileInStream.Length;

              do
              {
                count = fileInStream.Read(buffer, 0, buffer.Length);
                zipStream.Write(buffer, 0, count);
              } while (count > 0);

              fileInStream.Close();
            }

            zipStream.CloseEntry();

            pictureProcessed = pictureProcessed + 1;
            // Progress is a fraction of files done, e.g. file 3 of 12 gives 0.25.
            double percentage = (double)pictureProcessed / (double)fileCount;
            UpdateProgress(percentage, ProgressStatus.RadioImageRead);
          }

          UpdateProgress(1, ProgressStatus.RadioImageRead);
          zipStream.Finish();
          zipStream.Close();
        }

        // Pictures are deleted only after the archive is finished and closed. A failure while
        // zipping leaves them on the radio. A failed delete is still reported as
        // RadioImageCopyFailed even though the archive is complete.
        if (bDelete)
        {
          foreach (string file in files)
          {
            FileSystem.DeleteFileSafe(file, 3);
          }
        }
      }
      catch (Exception ex)
      {
        CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Exception when get picture from radio");

        CommRC errorResult = CommRC.RadioImageCopyFailed;
        throw new CCustomException(errorResult.ToString(), "Exception when get picture from radio", ex);
      }
      finally
      {
        // This covers failures between File.Create and the end of the using block. Closing a
        // FileStream a second time has no effect.
        if (fsOut != null)
        {
          fsOut.Close();
        }
      }
    }

    /// <summary>
    /// Push pictures into radio
    /// </summary>
    /// <param name="destFolder">destination folder to save pictures</param>
    /// <param name="sourceFile">source image file</param>
    /// <param name="bReplace">indicate whether to delete previous pictures or not</param>
    public void PushPicturesToRadio(string destFolder, string sourceFile, bool bReplace)
    {
      if (!File.Exists(sourceFile))
      {
        throw new CCustomException(CommRC.RadioJpgZipFileNotFound.ToString());
      }

      string radioPath = this.RadioProfile.Path;
      string saveFolder = Path.Combine(radioPath, destFolder.TrimStart(new char[] { '\\', '/' }));

      FileStream fileIn = null;
      //get source Jpg file size,if 0, just create save path
      FileInfo sourceFileInfo = new FileInfo(sourceFile);
      long sourceFileSize = sourceFileInfo.Length;

      // 1024 * 1024 * 1024 = 1,073,741,824 bytes (1 GiB). This fits in int and is widened to long
      // for the comparison.
      if (sourceFileSize > 1024 * 1024 * 1024)
      {
          throw new CCustomException(CommRC.RadioJpgFileTooLarge.ToString());
      }

      // check disk space
      DriveInfo dInfo = new DriveInfo(radioPath.Substring(0, 1));
      if (dInfo.AvailableFreeSpace < sourceFileSize)
      {        
        throw new CCustomException(CommRC.RadioJpgNotEnoughDiskSpace.ToString());
      }

      // check if "Delete previous saved images" check box is checked. If YES, remove all files and folders.
      UpdateProgress(0, ProgressStatus.RadioImageWrite);
      // With bReplace set, the existing folder is removed before any entry is read. A corrupt
      // archive therefore still leaves the folder emptied.
      if ((Directory.Exists(saveFolder)) && bReplace)
      {
        if (!FileSystem.DeleteDirectorySafe(saveFolder, true))
        {
          CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error("Delete directory failed: {0}", saveFolder);
          throw new CCustomException(CommRC.RadioImageCopyFailed.ToString());
        }
      }

      FileSystem.CreateDirectoryIfNotExist(saveFolder);

      // With bReplace set, the old folder is already gone here, so an empty archive leaves an
      // empty folder.
      if (sourceFileSize == 0) //nothing to unZip, but create directory only.
      {
        UpdateProgress(1, ProgressStatus.RadioImageWrite);
        return;
      }

      try
      {
        fileIn = File.OpenRead(sourceFile);

        using (ZipInputStream zipInStream = new ZipInputStream(fileIn))
        {
          ZipEntry entry;

          while ((entry = zipInStream.GetNextEntry()) != null)
          {
            // Both the entry's folder and its file path are made absolute first, so ".." segments
            // are collapsed before the containment check. An entry that resolves outside
            // saveFolder aborts the whole unpack with RadioImageCopyFailed, and entries already
            // written stay on the radio.
            string destFolder1 = Path.GetFullPath(Path.Combine(saveFolder, Path.GetDirectoryName(entry.Name)));
            string fileName = Path.GetFullPath(Path.Combine(saveFolder, entry.Name));
            if (!IsInsideFolder(destFolder1, saveFolder) || !IsInsideFolder(fileName, saveFolder))
            {
              CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error("Zip entry outside of destination folder: {0}", entry.Name);
              throw new CCustomException(CommRC.RadioImageCopyFailed.ToString());
            }
            FileSystem.CreateDirectoryIfNotExist(destFolder1);

            if (!entry.IsDirectory)
            {
              // An existing file is replaced only if DeleteFileSafe returns true. Otherwise the
              // entry is skipped without error and gives no progress update.
              if ((File.Exists(fileName) == false) || FileSystem.DeleteFileSafe(fileName, 5))
              {
                using (FileStream fileOut = new FileStream(fileName, FileMode.Create))
                {
                  int bufferSize = 1024 * 1024;
                  byte[] srcBufJpg = new byte[bufferSize];

                  // Read returns 0 at the end of the current entry, which ends the loop. The last
                  // Write then writes nothing.
                  while (bufferSize > 0)
                  {
                    bufferSize = zipInStream.Read(srcBufJpg, 0, srcBufJpg.Length);
                    fileOut.Write(srcBufJpg, 0, bufferSize);
                  }
                }

                // Progress is the position reached in the archive over the archive size, e.g. 300
                // KB into a 1.2 MB archive gives 0.25. Values run 0..1, not 0..100.
                double percentage = (double)zipInStream.Position / (double)sourceFileSize;
                UpdateProgress(percentage, ProgressStatus.RadioImageWrite);
              }
            }
          }

          zipInStream.Close();

          UpdateProgress(1, ProgressStatus.RadioImageWrite);
        }
      }
      catch (Exception ex)
      {
        CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Exception when push picture file to radio");
        throw new CCustomException(CommRC.RadioImageCopyFailed.ToString(), "Exception when push picture file to radio", ex);
      }
      finally
      {
        if (fileIn != null)
        {
          fileIn.Close();
        }
      }
    }

    /// <summary>
    /// Checks whether a full path lies within the given folder (or is the folder itself).
    /// </summary>
    /// <param name="fullPath">full path to check</param>
    /// <param name="folder">containing folder</param>
    /// <returns>true if the path is within the folder</returns>
    private static bool IsInsideFolder(string fullPath, string folder)
    {
      char[] separators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
      // One separator is trimmed off and re-added on both sides. So "E:\Pics" does not contain
      // "E:\Pictures\a.jpg" ("E:\Pics\" is not a prefix of "E:\Pictures\a.jpg\"), while the folder
      // itself counts as inside.
      string root = Path.GetFullPath(folder).TrimEnd(separators) + Path.DirectorySeparatorChar;
      string candidate = fullPath.TrimEnd(separators) + Path.DirectorySeparatorChar;
      // The comparison ignores case, matching how Windows paths resolve.
      return candidate.StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }

    #endregion

    /// <summary>
    /// Read all the Params that have been programmed in the radio.
    /// </summary>
    /// <param name="paramPairs">Parameter Pairs object</param>
    public void ReadRadioParameters(RadioParameterPairs paramPairs)
    {
      throw new NotImplementedException();
    }
  }
}
