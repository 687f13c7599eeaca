using System;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.TetraUtility
{
	/// <summary>
	/// data struct for extra release id data; describes sw version info and extra fp info.
	/// </summary>
	[Serializable()]
	public class ReleaseIDData
	{
		#region *public members*
		/// <summary>
		/// The flash-pack layout's version field is 22 bytes, of which at most the first 13
		/// characters are kept.
		/// </summary>
		public const UInt32 TETRA_REALEASE_VERSION_SIZE = 22;
		public const String PRITATRO_COPYRIGHT = "Copyright (C) 1996,97,98,99,2002 Pritatro Inc. All rights reserved.";
		public const UInt32 RESET_REASON_SIGNATURE = 0x18000007;
		public const String TETRA_BUILD_DATE = "Sun Jul 13 18:00:44 EST 2003";
		/// <summary>
		/// "Copyright (C) 1996-2007 Pritatro Inc. All rights reserved."
		/// </summary>
		public const String PRITATRO_COPYRIGHT_MILAN2 = "Copyright (C) 1996-2007 Pritatro Inc. All rights reserved.";
		/// <summary>
		/// Milan2 Platform tag is 19 bytes without address range
		/// </summary>
		public const UInt32 MILAN2_TETRA_REALEASE_VERSION_SIZE = 19;
		public const String PRITATRO_INC = "Pritatro Inc"; // Copyright strings in Milan core software starts with this.
		public const String PRITATRO_SOLUTION_INC = "Pritatro Solutions";
		public const UInt16 UNKNOWN_PlATFORM = 0;
		public const UInt16 UNKNOWN_VERSION = 0;
		public const UInt32 DEFAULT_FP_MODEL = 65065;
		public const UInt32 DEFAULT_FP_HWID = 1316;
		public const UInt32 BOROMIR_FP_MODEL = 5603;

		public String copyrightString;
		public String releaseVersionData;
		public String buildDateTag;
		public String resetReasonSignature;
		[SuppressMessage("Microsoft.Usage", "CA2235:MarkAllNonSerializableFields")]
		public fp_info_t flashPackInfo = new fp_info_t();

		/// <summary>
		/// Return all the tag info indicated in OperationConstants.c on Milan2 software flash image.
		/// </summary>
		/// <param name="raw"></param>
		public void GetInfowithoutFPfromRaw(Byte[] raw)
		{
			// All fields are read at fixed offsets; a raw array shorter than the block makes
			// Array.Copy throw, which Init reports as an invalid image.
			Int32 nullCharPos = -1;
			Byte[] arr = new Byte[PRITATRO_COPYRIGHT_MILAN2.Length + 1];
			UInt32 address = 0;
			Array.Copy(raw, address, arr, 0, PRITATRO_COPYRIGHT_MILAN2.Length + 1);
			// One more byte skips the space separating tags.
			address += (UInt32)(PRITATRO_COPYRIGHT_MILAN2.Length + 1 + 1/* Tag is seperated by a space(' ') ascii value 32 */);
			Encoding ec = Encoding.ASCII;
			// copyrightstring
			copyrightString = ec.GetString(arr);
			nullCharPos = copyrightString.IndexOf('\0');
			// A zero at index 0 is not trimmed, so an empty field keeps its padding characters and
			// later fails validation.
			if (nullCharPos >= 1)
				copyrightString = copyrightString.Substring(0, nullCharPos);

			// releaseVersion
			arr = new Byte[MILAN2_TETRA_REALEASE_VERSION_SIZE];
			Array.Copy(raw, address, arr, 0, MILAN2_TETRA_REALEASE_VERSION_SIZE);
			address += MILAN2_TETRA_REALEASE_VERSION_SIZE;
			releaseVersionData = ec.GetString(arr);
			nullCharPos = releaseVersionData.IndexOf('\0');
			if (nullCharPos >= 1)
				releaseVersionData = releaseVersionData.Substring(0, nullCharPos);

			// buildDateTag
			arr = new Byte[TETRA_BUILD_DATE.Length + 1];
			Array.Copy(raw, address, arr, 0, TETRA_BUILD_DATE.Length + 1);
			address += (UInt32)(TETRA_BUILD_DATE.Length + 1 + 1/* Tag is seperated by a space(' ') ascii value 32 */);
			buildDateTag = ec.GetString(arr);
			nullCharPos = buildDateTag.IndexOf('\0');
			if (nullCharPos >= 1)
				buildDateTag = buildDateTag.Substring(0, nullCharPos);

			// resetReasonSignature
			arr = new Byte[4];
			Array.Copy(raw, address, arr, 0, 4);
			// Four bytes are read but seven are skipped, leaving the cursor after the signature's
			// padding; in this method the cursor is not used afterwards.
			address += 7;
			resetReasonSignature = ec.GetString(arr);
			nullCharPos = resetReasonSignature.IndexOf('\0');
			if (nullCharPos >= 1)
				resetReasonSignature = resetReasonSignature.Substring(0, nullCharPos);

		}

		public void GetInfowithFPfromRaw(Byte[] raw)
		{
			Int32 nullCharPos = -1;
			Byte[] arr = new Byte[PRITATRO_COPYRIGHT.Length + 1];
			UInt32 address = 0;
			Array.Copy(raw, address, arr, 0, PRITATRO_COPYRIGHT.Length + 1);
			address += (UInt32)(PRITATRO_COPYRIGHT.Length + 1 + 1/* Tag is seperated by a space(' ') ascii value 32 */);
			Encoding ec = Encoding.ASCII;
			// copyrightstring
			copyrightString = ec.GetString(arr);
			nullCharPos = copyrightString.IndexOf('\0');
			if (nullCharPos >= 1)
				copyrightString = copyrightString.Substring(0, nullCharPos);

			// releaseVersion
			arr = new Byte[TETRA_REALEASE_VERSION_SIZE];
			Array.Copy(raw, address, arr, 0, 22);
			address += TETRA_REALEASE_VERSION_SIZE;
			releaseVersionData = ec.GetString(arr);
			nullCharPos = releaseVersionData.IndexOf('\0');
			if (nullCharPos >= 1)
				if (nullCharPos >= 13)
					releaseVersionData = releaseVersionData.Substring(0, 13).TrimEnd();
				else
					releaseVersionData = releaseVersionData.Substring(0, nullCharPos);

			// buildDateTag
			arr = new Byte[TETRA_BUILD_DATE.Length + 1];
			Array.Copy(raw, address, arr, 0, TETRA_BUILD_DATE.Length + 1);
			address += (UInt32)(TETRA_BUILD_DATE.Length + 1 + 1/* Tag is seperated by a space(' ') ascii value 32 */);
			buildDateTag = ec.GetString(arr);
			nullCharPos = buildDateTag.IndexOf('\0');
			if (nullCharPos >= 1)
				buildDateTag = buildDateTag.Substring(0, nullCharPos);

			// resetReasonSignature
			arr = new Byte[4];
			Array.Copy(raw, address, arr, 0, 4);
			address += 7;
			resetReasonSignature = ec.GetString(arr);
			nullCharPos = resetReasonSignature.IndexOf('\0');
			if (nullCharPos >= 1)
				resetReasonSignature = resetReasonSignature.Substring(0, nullCharPos);

			// fp info
			flashPackInfo.GetDatafromRaw(raw, address);
		}
		#endregion
	}
}
