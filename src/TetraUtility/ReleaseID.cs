using System;
using System.Diagnostics.CodeAnalysis;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.TetraUtility
{
	/// <summary>
	/// data object for extra release id data; describes sw version info and extra fp info.
	/// </summary>
	[Serializable()]
	public class ReleaseID
	{
		/// <summary>
		/// A Frodo radio's release ID without flash pack info holds its platform and version in hex.
		/// </summary>
		public ReleaseID(bool isFrodoRadio = false)
		{
			_isFrodoRadio = isFrodoRadio;
		}

		#region *public members*
		public bool HasFP
		{
			get { return _init && _hasFP; }
		}
		public ByteOrder ByteOrder
		{
			// Before a successful Init this reports BigEndian, which matches the field's initial
			// value.
			get { return _init ? _byteOrder : ByteOrder.BigEndian; }
		}

		public fp_info_t FPInfo
		{
			get { return (_init && _hasFP) ? _data.flashPackInfo : null; }
		}

		public Boolean GetPlatform(out UInt16 platform)
		{
			platform = 0;
			if (_init)
			{
				try
				{
					// Characters 1 and 2 hold the platform. Here each character is read as a
					// decimal digit but weighted as a hex nibble, so "T12" gives 1*16+2 = 18.
					// Without _isFrodoRadio, "12" is read as decimal 12; with it, as hex 0x12 =
					// 18.
					if (_resType == ReleaseIDType.ReleaseIDWithFP || _resType == ReleaseIDType.ReleaseIDExtension)
						platform = (UInt16)(Convert.ToByte(_data.releaseVersionData.Substring(1, 1)) * 0x10 + Convert.ToByte(_data.releaseVersionData.Substring(2, 1)));
					else if (!_isFrodoRadio)
						platform = Convert.ToUInt16(_data.releaseVersionData.Substring(1, 2));
					else
						platform = Convert.ToUInt16(_data.releaseVersionData.Substring(1, 2), 16);
				}
				catch
				{
					// A short string or a non-digit character lands here, so the result is false
					// even after a successful Init.
					platform = 0;
					return false;
				}
			}
			return _init;
		}

		public Boolean GetSwVersion(out UInt16 swVer)
		{
			swVer = 0;
			if (_init)
			{
				try
				{
					// For these types, characters 8 to 11 form four hex nibbles, so "0106" gives
					// 0x0106 = 262. The non-_isFrodoRadio branch puts decimal pairs at characters
					// 4-5 and 7-8 into the high and low bytes: "12" and "34" give (12<<8)+34 =
					// 3106. The _isFrodoRadio branch instead reads each character at 8 to 11 as
					// its code minus '0', weighted by 16.
					if (_resType == ReleaseIDType.ReleaseIDWithFP || _resType == ReleaseIDType.ReleaseIDExtension)
						swVer = (UInt16)(Convert.ToByte(_data.releaseVersionData.Substring(8, 1)) * 16 * 16 * 16
							+ Convert.ToByte(_data.releaseVersionData.Substring(9, 1)) * 16 * 16
							+ Convert.ToByte(_data.releaseVersionData.Substring(10, 1)) * 16
							+ Convert.ToByte(_data.releaseVersionData.Substring(11, 1)));
					else if (!_isFrodoRadio)
						swVer = (UInt16)((((byte)_data.releaseVersionData[4] - 48) * 10 + ((byte)_data.releaseVersionData[5] - 48) << 8) + (((byte)_data.releaseVersionData[7] - 48) * 10 + ((byte)_data.releaseVersionData[8] - 48)));
					else
						swVer = (UInt16)((((byte)_data.releaseVersionData[8] - 48) * 16 + ((byte)_data.releaseVersionData[9] - 48) << 8) + (((byte)_data.releaseVersionData[10] - 48) * 16 + ((byte)_data.releaseVersionData[11] - 48)));
				}
				catch
				{
					swVer = 0;
					return false;
				}
			}
			return _init;
		}
		// Some radios(Brick, Rigel) has platform subversion frmat T001.001.0006.00, so we use this function to get string sw info
		public Boolean GetStrSwInfo(out String swVer)
		{
			swVer = "";
			if (_init)
			{
				try
				{
					if (_resType == ReleaseIDType.ReleaseIDWithFP || _resType == ReleaseIDType.ReleaseIDExtension)
						swVer = _data.releaseVersionData;
					else
					{
						UInt16 val = 0;
						// The numeric version is shown in uppercase hex, so 3106 becomes "C22".
						if (GetSwVersion(out val))
							swVer = String.Format("{0:X}", val);
						else
							return false;
					}
				}
				catch
				{
					swVer = "";
					return false;
				}
			}
			return _init;
		}

		public Boolean GetStrFullSwInfo(out String swVer)
		{
			swVer = "";
			if (_init)
			{
				try
				{
					if (_resType == ReleaseIDType.ReleaseIDWithFP || _resType == ReleaseIDType.ReleaseIDExtension)
						return GetStrSwInfo(out swVer);

					String strSw = "";
					// Builds a string of the first character, then the platform, then ".???.",
					// then the software string. Without _isFrodoRadio the decimal platform digits
					// are shown in hex, so "12" becomes "C".
					if (GetStrSwInfo(out strSw))
						if (!_isFrodoRadio)
							swVer = _data.releaseVersionData.Substring(0, 1) + String.Format("{0:X}", Convert.ToUInt16(_data.releaseVersionData.Substring(1, 2))) + ".???." + strSw;
						else
							swVer = _data.releaseVersionData.Substring(0, 1) + _data.releaseVersionData.Substring(1, 2) + ".???." + strSw;
					else
						return false;
				}
				catch
				{
					swVer = "";
					return false;
				}
			}
			return _init;
		}

		public Boolean Init(ByteOrder byteOrder, UInt32 modelType, String cpVer, Byte[] imgData, out CommRC rcCode)
		{
			rcCode = CommRC.OK;
			try
			{
				// Rejects a zero model, an empty version string or missing image bytes before any
				// state is touched.
				if (modelType == 0 || String.IsNullOrEmpty(cpVer) || imgData == null)
				{
					rcCode = CommRC.RX_INVALID_PARAMETERS;
					return false;
				}
				_byteOrder = byteOrder;
				// _hasFP is set even if a later step fails, but HasFP and FPInfo also require
				// _init.
				_hasFP = TetraUtil.CheckFPExisting(modelType, cpVer);
				TetraRadioModelInfo tmod = CommConfigManager.Instance.GetModel((int)modelType);
				if (tmod == null)
				{
					rcCode = CommRC.CMDLINE_MODEL_TYPE_UNKNOWN;
					return false;
				}
				_resType = TetraUtil.GetReleaseIDType(cpVer, tmod.UniqueModelNumber);
				if (_resType == ReleaseIDType.ReleaseIDInvalid)
				{
					rcCode = CommRC.PROGRESS_RELEASE_ID_INVALID;
					return false;
				}

				// The release-ID type decides which header layout the raw bytes are parsed with.
				if (_resType == ReleaseIDType.ReleaseIDWithFP || _resType == ReleaseIDType.ReleaseIDExtension)
					_data.GetInfowithFPfromRaw(imgData);
				else
					_data.GetInfowithoutFPfromRaw(imgData);
				if (IsValidate())
				{
					// The flash-pack addresses are only reordered after the header passes
					// validation.
					if (_hasFP && _byteOrder == ByteOrder.BigEndian)
					{
						ByteOrderOp.ReverseBytesRaw(ref _data.flashPackInfo.pFPEndAdd);
						ByteOrderOp.ReverseBytesRaw(ref _data.flashPackInfo.pFPStartAdd);
					}
					_init = true;
				}
				else
				{
					_init = false;
					rcCode = CommRC.PROGRESS_RELEASE_ID_INVALID;
				}
				// On a failed validation _init is cleared, so the result matches rcCode
				// here.
				return _init;
			}
			catch (CCustomException ex)
			{
				Pritatro.Common.LogUtility.LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error(ex, ex.ErrorID);
				rcCode = CommRC.INVALID_FLASH_IMAGE_FORMAT;
				return false;
			}
			catch (NotImplementedException e)
			{
				// Only this exact message maps to a code. With any other message, rcCode stays OK
				// while the method still returns false.
				if (e.Message.Equals("parse model.FlashPackSupport", StringComparison.InvariantCultureIgnoreCase))
				{
					// Not an error. This radio model does not support flash packs.
					rcCode = CommRC.RADIO_DOES_NOT_SUPPORT_FLASH_PACK;
				}
				return false;
			}
			catch (Exception ex)
			{
				rcCode = CommRC.INVALID_FLASH_IMAGE_FORMAT;
				Pritatro.Common.LogUtility.LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
				return false;
			}
		}

		private Boolean IsValidate()
		{
			// just check whether copyrightstring shows "Pritatro Inc"...
			if (_data == null || String.IsNullOrEmpty(_data.copyrightString)) return false;

			if (!(_data.copyrightString.IndexOf(ReleaseIDData.PRITATRO_INC, StringComparison.InvariantCulture) != -1 || _data.copyrightString.IndexOf(ReleaseIDData.PRITATRO_SOLUTION_INC, StringComparison.InvariantCulture) != -1)) return false;

			return true;
		}
		#endregion

		#region *private members*
		/// <summary>
		/// Every getter checks _init and returns its default until Init succeeds.
		/// </summary>
		private bool _init;
		private bool _hasFP;
		private bool _isFrodoRadio;
		private ReleaseIDType _resType;
		private ByteOrder _byteOrder = ByteOrder.BigEndian;
		/// <summary>
		/// The parsed header is left out of serialization.
		/// </summary>
		[NonSerialized()]
		private ReleaseIDData _data = new ReleaseIDData();
		#endregion
	}
}
