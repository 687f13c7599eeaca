/*
 * Reads identifying and capability data from a radio through an IRadioCommand and hands it out one
 * field at a time. One constructor queries the model number and security version from the device
 * itself, while the other takes both as given. Both constructors derive a device type from the
 * model number through the product family. That device type and the codeplug version gate each
 * GetDeviceInfo call through the family's IsInfoSupported check before FetchDeviceInfo maps the
 * field to a specific device query. Unsupported fields yield default(T), and fields that
 * FetchDeviceInfo does not handle yield null.
 */
using System;
using System.Text;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.IshHandler;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.Rcmp;
using Pritatro.Common.CustomException;

namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// DeviceInfoFetcher
    /// </summary>
    internal class DeviceInfoFetcher
    {
        /// <summary>
        /// PCR product family
        /// </summary>
        private readonly PcrProductFamily productFamily;

        /// <summary>
        /// RadioCommand wrapper
        /// </summary>
        private readonly IRadioCommand IOController;

        /// <summary>
        /// Device type in the product family
        /// </summary>
        private readonly DeviceType deviceType;

        /// <summary>
        /// Initializes a new instance of the DeviceInfoFetcher class
        /// </summary>
        /// <param name="ioController">PCR radio command instance</param>
        /// <param name="productFamily">Product family</param>
        public DeviceInfoFetcher(IRadioCommand ioController, PcrProductFamily productFamily)
        {
            this.IOController = ioController;
            this.productFamily = productFamily;
            // This constructor makes two device round trips, so it needs a live connection.
            // Trailing NUL characters are stripped from the security version, which then serves as
            // the codeplug version for every later support check.
            this.ModelNumber = this.IOController.QueryRadioModelNumber();
            this.CodeplugVersion = this.IOController.QuerySecurityVersion().TrimEnd('\0');
            // This must come after ModelNumber is set, because the device type is derived from it.
            this.deviceType = this.productFamily.GetDeviceType(this.ModelNumber);
        }

        /// <summary>
        /// Initializes a new instance of the DeviceInfoFetcher class from cache
        /// </summary>
        /// <param name="ioController">PCR radio command instance</param>
        /// <param name="productFamily">Product family</param>
        /// <param name="modelNumber">Model Number</param>
        /// <param name="codeplugVersion">Codeplug version</param>
        public DeviceInfoFetcher(IRadioCommand ioController, PcrProductFamily productFamily, string modelNumber, string codeplugVersion)
        {
            // No device I/O happens here: the model number and codeplug version are stored exactly
            // as passed, with no NUL trimming.
            this.IOController = ioController;
            this.productFamily = productFamily;
            this.ModelNumber = modelNumber;
            this.CodeplugVersion = codeplugVersion;
            this.deviceType = this.productFamily.GetDeviceType(this.ModelNumber);
        }

        /// <summary>
        /// Gets the Model Number
        /// </summary>
        public string ModelNumber { get; private set; }

        /// <summary>
        /// Gets the Codeplug Version
        /// </summary>
        public string CodeplugVersion { get; private set; }

        /// <summary>
        /// Gets the product family
        /// </summary>
        public ProductFamily ProductFamily
        {
            get
            {
                // Only a Montreal-family matrix repeater is reported as XPR8000Series; every other
                // family and device type combination passes through unchanged.
                ProductFamily family = this.productFamily.Family;
                if (this.IsMatrixRepeater() && family == ProductFamily.Montreal)
                {
                    family = ProductFamily.XPR8000Series;
                }

                return family;
            }
        }

        /// <summary>
        /// Is Matrix repeater device
        /// </summary>
        /// <returns>TRUE if Matrix repeater device</returns>
        private bool IsMatrixRepeater()
        {
            // Both repeater types count as matrix repeaters. This choice drives the ProductFamily
            // remap, which serial number query is used, and whether IsDualBoard is queried.
            return this.deviceType == DeviceType.BanditRepeater ||
                this.deviceType == DeviceType.Repeater;
        }

        /// <summary>
        /// Get device info base on device info field
        /// </summary>
        /// <typeparam name="T">T type</typeparam>
        /// <param name="infoField">device info field</param>
        /// <returns>device info instance</returns>
        public T GetDeviceInfo<T>(DeviceInfoField infoField)
        {
            // Support is re-evaluated on every call; nothing is cached. T must match the runtime
            // type that FetchDeviceInfo boxes. For example, AvailableMemory is boxed as int, so T
            // must be int for that field.
            if (this.productFamily.IsInfoSupported(infoField, this.deviceType, this.CodeplugVersion))
            {
                return (T)this.FetchDeviceInfo(infoField);
            }

            // For an unsupported field this gives null for reference types and false or 0 for
            // value types, so an unsupported bool field reads as false.
            return default(T);
        }

        /// <summary>
        /// Query update status
        /// </summary>
        /// <returns>Upgrade start pointer</returns>
        public byte QueryRadioUpdateStatus()
        {
            // Passes straight through to the device, with no support check.
            return this.IOController.QueryRadioUpdateStatus();
        }

        /// <summary>
        /// Check if device info is supported
        /// </summary>
        /// <param name="infoField">Device info field</param>
        /// <returns>TRUE if device info is supported</returns>
        public bool IsInfoSupported(DeviceInfoField infoField)
        {
            return this.productFamily.IsInfoSupported(infoField, this.deviceType, this.CodeplugVersion);
        }

        /// <summary>
        /// Fetch Device Info
        /// </summary>
        /// <param name="infoField">RcmpDeviceInfoField</param>
        /// <returns>device Info</returns>
        private object FetchDeviceInfo(DeviceInfoField infoField)
        {
            // Computed once per call as a local, so the SerialNumber case can override it without
            // changing the instance's device type.
            var repeaterModel = this.IsMatrixRepeater();
            object info = null;
            switch (infoField)
            {
                case DeviceInfoField.SerialNumber:
                    {
                        // Bahama models read the radio serial number even when their device type
                        // is a repeater.
                        if (this.productFamily.IsBahamaModel(this.productFamily.UUID))
                        {
                            repeaterModel = false;
                        }

                        if (repeaterModel)
                        {
                            // Matrix repeaters report the product serial; all other devices report
                            // the radio serial. The raw bytes are decoded as ASCII and any
                            // trailing NUL padding is trimmed.
                            info = Encoding.ASCII.GetString(this.IOController.QueryProductSerialNumber()).TrimEnd('\0');
                        }
                        else
                        {
                            info = Encoding.ASCII.GetString(this.IOController.QueryRadioSerialNumber()).TrimEnd('\0');
                        }
                    }

                    break;
                case DeviceInfoField.BrickRXSerialNumber:
                // Both brick serial fields return the same radio serial query result.
                case DeviceInfoField.BrickTXSerialNumber:
                    info = Encoding.ASCII.GetString(this.IOController.QueryRadioSerialNumber()).TrimEnd('\0');
                    break;
                case DeviceInfoField.Is32MPlatform:
                    info = this.IOController.Is32MPlatform();
                    break;
                case DeviceInfoField.MacAddress:
                    info = this.IOController.QueryRepeaterMacAddress();
                    break;
                case DeviceInfoField.MacAddressPort1:
                    info = this.IOController.GetMacAddressByPort(MacAddressPort.Port1);
                    break;
                case DeviceInfoField.MacAddressPort2:
                    info = this.IOController.GetMacAddressByPort(MacAddressPort.Port2);
                    break;
                case DeviceInfoField.MacAddressWIFIPort1:
                    info = this.IOController.GetWLANMacAddress(MacAddressPort.Port1);
                    break;
                case DeviceInfoField.MacAddressWIFIPort2:
                    info = this.IOController.GetWLANMacAddress(MacAddressPort.Port2);
                    break;
                case DeviceInfoField.AvailableLPSpace:
                    // Boxed as int, so callers must request T as int.
                    info = (int)this.IOController.GetAvailabeSpaceForLanguagePack();
                    break;
                case DeviceInfoField.AvailableMemory:
                    info = (int)this.IOController.QueryRadioAvailableMemory();
                    break;
                case DeviceInfoField.Region:
                    info = this.IOController.QueryRadioRegion();
                    break;
                case DeviceInfoField.FpgaInfo:
                    // If the controller status query fails with a CommonException, the whole
                    // FpgaInfo result becomes null. Other exception types propagate to the caller,
                    // as do failures in the controller version queries that follow.
                    FpgaInfo temp = new FpgaInfo();
                    try
                    {
                        temp.FPGAControllerStatus = this.IOController.QueryFPGAControllerStatus();
                    }
                    catch (CommonException ex)
                    {
                        TraceLogger.Instance.WriteError("Query FPGA QueryFPGAControllerStatus Failure {0}", ex.ToString());
                        temp = null;
                    }

                    if (temp != null)
                    {
                        temp.FPGAControllerAlternativeVersion = this.IOController.QueryFPGAControllerAlternativeVersion();
                        temp.FPGAControllerFactoryVersion = this.IOController.QueryFPGAControllerFactoryVersion();
                        temp.FPGAControllerActiveVersion = this.IOController.QueryFPGAControllerActiveVersion();

                        try
                        {
                            // Any exception from the availability check is logged and treated as
                            // "no wireline", which skips all wireline queries.
                            temp.IsWirelineAvailable = this.IOController.IsWirelineAvailable();
                        }
                        catch (Exception ex)
                        {
                            TraceLogger.Instance.WriteError("Query FPGA IsWirelineAvailable Failure {0}", ex.ToString());
                            temp.IsWirelineAvailable = false;
                        }

                        if (temp.IsWirelineAvailable)
                        {
                            try
                            {
                                // A failed wireline status query is logged and recorded as
                                // NotLoaded, but the three wireline version queries are still
                                // attempted.
                                temp.FPGAWirelineStatus = this.IOController.QueryFPGAWirelineStatus();
                            }
                            catch (Exception ex)
                            {
                                TraceLogger.Instance.WriteError("Query FPGA FPGAWirelineStatus Failure {0}", ex.ToString());
                                temp.FPGAWirelineStatus = FPGAStatus.NotLoaded;
                            }

                            temp.FPGAWirelineAlternativeVersion = this.IOController.QueryFPGAWirelineAlternativeVersion();
                            temp.FPGAWirelineFactoryVersion = this.IOController.QueryFPGAWirelineFactoryVersion();
                            temp.FPGAWirelineActiveVersion = this.IOController.QueryFPGAWirelineActiveVersion();
                        }
                        else
                        {
                            // Without wireline, only the status is set; the wireline version
                            // fields keep whatever defaults FpgaInfo gives them.
                            temp.FPGAWirelineStatus = FPGAStatus.NotLoaded;
                        }
                    }

                    info = temp;
                    break;
                case DeviceInfoField.LanguagePackInfo:
                    info = this.IOController.ReadLanguagePackInfo();
                    break;
                case DeviceInfoField.LanguagePackData:
                    info = this.IOController.ReadLanguagePackData();
                    break;
                case DeviceInfoField.TTSLanguagePackInfo:
                    info = this.IOController.ReadTTSLanguagePackInfo();
                    break;
                case DeviceInfoField.TTSLanguagePackData:
                    info = this.IOController.ReadTTSLanguagePackData();
                    break;
                case DeviceInfoField.IsLowBattery:
                    info = this.IOController.IsLowBattery();
                    break;
                case DeviceInfoField.BootloaderVersion:
                    info = this.IOController.QueryBootloaderVersion().TrimEnd('\0');
                    break;
                case DeviceInfoField.L3BootloaderVersion:
                    info = this.IOController.QueryL3BootloaderVersion().TrimEnd('\0');
                    break;
                case DeviceInfoField.ConfigurationVersion:
                    info = this.IOController.QueryConfigurationVersion().TrimEnd('\0');
                    break;
                case DeviceInfoField.KernelVersion:
                    info = this.IOController.QueryKernelVersion().TrimEnd('\0');
                    break;
                case DeviceInfoField.DSPCapability:
                    info = this.IOController.IsDspCapabilityEnabled();
                    break;
                case DeviceInfoField.DTPCapability:
                    info = this.IOController.IsDTPCapabilityEnabled();
                    break;
                case DeviceInfoField.WelcomeBitmap:
                    // The product family's file table is keyed by the enum member's name, here
                    // "WelcomeBitmap".
                    string welcomeBitmap = DeviceInfoField.WelcomeBitmap.ToString();
                    if (this.productFamily.ReadFiles != null && this.productFamily.ReadFiles.ContainsKey(welcomeBitmap))
                    {
                        FileItem tempFile = this.productFamily.ReadFiles[welcomeBitmap];
                        // A fresh FileItem copies only the partition and path, with size 0 and no
                        // content. The entry stored in ReadFiles is therefore left untouched while
                        // the read fills in the copy.
                        FileItem newFileItem = new FileItem(tempFile.PartionID, tempFile.FilePath, 0, null, null, null);
                        try
                        {
                            using (var stream = this.IOController.FileRead(newFileItem.PartionID, newFileItem.FilePath, null))
                            {
                                newFileItem.FileContent = stream.ToArray();
                                newFileItem.FileSize = stream.Length;
                            }

                            info = newFileItem;
                        }
                        catch (CommonException ex)
                        {
                            // A RadioRespondError from the device turns into a null result; any
                            // other CommonException is rethrown to the caller.
                            if (ex.ErrorCode != (int)CommonCommunicationError.CommonCommunicationErrorCode.RadioRespondError)
                            {
                                throw;
                            }

                            info = null;
                        }
                    }
                    else
                    {
                        info = null;
                    }

                    break;
                case DeviceInfoField.IsDualBoard:
                    // The device is asked only when it is a matrix repeater outside BeijingSeries.
                    // In every other case the result is false without any device I/O. For a Bahama
                    // repeater this check still sees true, because the SerialNumber override does
                    // not run in this case.
                    if (repeaterModel && this.productFamily.Family != ProductFamily.BeijingSeries)
                    {
                        info = this.IOController.IsDualBoard();
                    }
                    else
                    {
                        info = false;
                    }

                    break;
                case DeviceInfoField.RemoteSerialNumber:
                    info = Encoding.ASCII.GetString(this.IOController.QueryRemoteSerialNumber()).TrimEnd('\0');
                    break;
                case DeviceInfoField.PasswordStatus:
                    info = this.IOController.QueryPasswordStatus();
                    break;
                case DeviceInfoField.PhysicalSerialNumber:
                    // The query is issued once for the null check and again for the value. The
                    // bytes become uppercase hex with no separators; for example, 0x0A 0xFF
                    // becomes "0AFF".
                    if (this.IOController.QueryRadioPhysicalSerialNumber() != null)
                    {
                        info = BitConverter.ToString(this.IOController.QueryRadioPhysicalSerialNumber()).Replace("-", "");
                    }
                    else
                    {
                        info = null;
                    }

                    break;
                case DeviceInfoField.SMADate:
                    info = this.IOController.QueryRadioSMADate();
                    break;
                case DeviceInfoField.WarrantyDate:
                    info = this.IOController.QueryRadioWarrantyDate();
                    break;
                case DeviceInfoField.IsCLLCapable:
                    info = this.IOController.IsCLLCapable();
                    break;
                // Any field not listed here yields null, which GetDeviceInfo passes on as null for
                // a reference type T.
                default:
                    info = null;
                    break;
            }

            return info;
        }

        /// <summary>
        /// Fetch tuning version via file transfer.
        /// This is only support for CEDEC paradise at the moment.
        /// </summary>
        /// <param name="filePath">file path of codeplug0.dat</param>
        /// <param name="ver">tuning version</param>
        /// <returns>True if fetch successfully</returns>
        public bool FetchTuningVersionForParadise(string filePath, out string ver)
        {
            ver = string.Empty;
            // The tuning version is the three bytes at offsets 17, 18 and 19, each rendered as two
            // lowercase hex digits. For example, 0x01 0x0A 0xFF gives "010aff".
            const int FirstByteOfTuningVersion = 17;
            const int TuningVersionLength = 3;

            // This checks the remapped ProductFamily property. Any family other than CEDEC, or an
            // empty path, returns false before any file I/O.
            if (this.ProductFamily != ProductFamily.CEDEC || string.IsNullOrEmpty(filePath))
            {
                return false;
            }

            try
            {
                // The file is always read from partition 0.
                using (var stream = this.IOController.FileRead(0, filePath, null))
                {
                    byte[] codeplug = stream.ToArray();
                    // A file of 20 bytes or fewer leaves ver empty, yet the method still returns
                    // true.
                    if (codeplug.Length > FirstByteOfTuningVersion + TuningVersionLength)
                    {
                        for (int sz = FirstByteOfTuningVersion;
                            sz < FirstByteOfTuningVersion + TuningVersionLength;
                            sz++)
                        {
                            ver += Convert.ToString(codeplug[sz], 16).PadLeft(2, '0');
                        }
                    }
                }
            }
            catch
            {
                // Any exception from the file read or the conversion is swallowed and reported
                // only as a false result.
                return false;
            }

            return true;
        }
    }
}
