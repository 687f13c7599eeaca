/*
 * Declares shared sequence manager types: device info field keys, device type codes, PCR partition
 * ids, the contract for PCR memory reads and image reorg, and the CSAVM type names.
 */
using System;
using System.Xml.Serialization;
using System.Timers;


using Pritatro.Common.Communication;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.CommonUtil;

using Pritatro.Common.Communication.Pba;

namespace Pritatro.Common.Communication.SequenceManager
{
	/// <summary>
	/// Members take implicit values in declaration order starting at 0, so adding a field anywhere
	/// but the end renumbers every field after it.
	/// </summary>
	public enum DeviceInfoField
	{
		SerialNumber,
		Is32MPlatform,
		MacAddress,
		AvailableLPSpace,
		AvailableMemory,
		Region,
		FpgaInfo,
		LanguagePackInfo,
		LanguagePackData,
		TTSLanguagePackInfo,
		TTSLanguagePackData,
		IsLowBattery,
		BootloaderVersion,
		WelcomeBitmap,
		L3BootloaderVersion,
		ConfigurationVersion,
		KernelVersion,
		IsDualBoard,
		RemoteSerialNumber,
		DSPCapability,
		PasswordStatus,
		DTPCapability,
		MacAddressPort1,
		MacAddressPort2,
		MacAddressWIFIPort1,
		MacAddressWIFIPort2,
		PhysicalSerialNumber,
			BrickRXSerialNumber,
			BrickTXSerialNumber,
			SMADate,
			WarrantyDate,
			IsCLLCapable
	}

	/// <summary>
	/// Each named type sets a distinct single bit of a uint, so types can be ORed into a mask and
	/// tested with AND. Any sets all 16 low bits and so matches every named type.
	/// </summary>
	public enum DeviceType : uint
	{
		Unknown = 0x0000,
		PortablePlain = 0x0001,
		PortableDisplay = 0x0002,
		AndorraPlain = 0x0004,
		AndorraDisplay = 0x0008,
		MobilePlain = 0x0010,
		MobileDisplay = 0x0020,
		TahitiPlus = 0x0040,
		Repeater = 0x0080,
		BanditRepeater = 0x0100,
		TimorPlain = 0x0200,
		TongaPlus = 0x0400,
		BermudaAO = 0x0800,
		NilePlain = 0x1000,
		Any = 0xffff,
	}

	enum PcrPartition : byte
	{
		Application = 0x80,
		Security = 0x81,
		Tune = 0x82,
		Cfs = 0x87,
		Ucl = 0x93
	}

	/// <summary>
	/// Implementations are IDisposable, so whoever creates one disposes it after its read and reorg
	/// calls.
	/// </summary>
	interface IPCRRPOperations : IDisposable
	{
		void ReadMemory(string fileID, int startAddress, int endAddress, string filePath, IProgressIndicator ProgressIndicator);
		void SendImageReorg(IProgressIndicator progressIndicator);
		void EnableDecompression();
	}

	public enum CSAVMType
	{
		TC_IM,
		UEM,
		MNIS,
		VM4
	}
}
