using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Pritatro.Common.Communication.AmpConfigPackage;
using Pritatro.Common.Communication.AmpRequest;
using Pritatro.Common.Communication.AmpRequest.Models;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.Extensions;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.Utils;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Talks to the radio's AP processor over HTTP: a read or write is a job descriptor posted to
    /// the radio, then the configuration package (and for a firmware job the firmware package
    /// first) posted or fetched under the name the job gives it. Each request is repeated while the
    /// radio asks to retry. The session calls do nothing.
    /// </summary>
    public class AmpApSequenceManager : ISequenceManager, IUpdatesDeviceForFlash
    {
        private readonly AmpRequestRepeater _repeater;
        private readonly IAmpPackageFilePathProvider _packageFilePathProvider;

        /// <param name="packageFilePathProvider">Gives the firmware package of a codeplug, or null
        /// for a codeplug-only write.</param>
        public AmpApSequenceManager(IMessageExecutor messageExecutor, IAmpPackageFilePathProvider packageFilePathProvider)
        {
            _repeater = new AmpRequestRepeater(messageExecutor, HttpAmpMessageBase.DefaultRetryAfter);
            _packageFilePathProvider = packageFilePathProvider;
        }

        public IProgressIndicator ProgressIndicator { get; set; }

        public ExtendedDeviceInfo ExtendedDeviceInfo { get; set; }

        public DeviceInfo ReadDeviceInfo()
        {
            return ReadExtendedDeviceInfo();
        }

        /// <summary>
        /// The AP device info, mapped from the radio's device inventory.
        /// </summary>
        public ExtendedDeviceInfo ReadExtendedDeviceInfo()
        {
            var deviceInfo = new AmpDeviceInfo { ProcessorType = global::ProcessorType.Ap };
            deviceInfo.MapFromDeviceInventoryResponse(_repeater.RepeatRequest(new HttpAmpGetDeviceInventoryRequest()).DeviceInventory);
            return deviceInfo;
        }

        /// <summary>
        /// Posts a read job and takes the codeplug out of the configuration package the radio
        /// fills, under the codeplug version of its inventory.
        /// </summary>
        public PbaObject ReadDevice(PbaObject referencePba, ushort sessionId, List<ushort> skippedIshTypes = null)
        {
            string codeplugVersion = ReadDeviceInfo().CodeplugVersion;
            _repeater.RepeatRequest(new HttpAmpPostJobDescriptorRequest(JobDescriptorFactory.BuildJobDescriptorForRead()));
            byte[] configPackage = _repeater.RepeatRequest(new HttpAmpGetConfigPackageRequest()).ConfigPackage;
            using (var package = new ZipArchive(new MemoryStream(configPackage)))
            using (Stream codeplug = package.GetEntry(PackageGenerator.CodeplugFileName).Open())
            {
                return codeplug.ToArrayBytes().ToPbaObject(codeplugVersion);
            }
        }

        /// <summary>
        /// Posts a codeplug job, or a firmware job when the provider gives a firmware package, and
        /// then its packages.
        /// </summary>
        public PbaObject WriteDevice(PbaObject pbaObject, ushort sessionId, string pcrNewPassword, bool hostedDepotOperation)
        {
            string firmwarePackagePath = _packageFilePathProvider.GetPackageFilePath(pbaObject);
            HttpJobDescriptor jobDescriptor = firmwarePackagePath == null
                ? JobDescriptorFactory.BuildJobDescriptorForWriteCodeplug()
                : JobDescriptorFactory.BuildJobDescriptorForWriteFirmware();
            _repeater.RepeatRequest(new HttpAmpPostJobDescriptorRequest(jobDescriptor));
            if (firmwarePackagePath != null)
            {
                _repeater.RepeatRequest(new HttpAmpPostFirmwarePackageRequest(firmwarePackagePath));
            }
            _repeater.RepeatRequest(new HttpAmpPostConfigPackageRequest(new PackageGenerator().GeneratePackage(pbaObject)));
            return pbaObject;
        }

        public void UpdateDevice(PbaObject pbaObject, ushort sessionId, bool hostedDepotOperation)
        {
            WriteDevice(pbaObject, sessionId, null, hostedDepotOperation);
        }

        public void ValidateUpdate()
        {
            throw new NotSupportedException();
        }

        public void UpdateDigitalSignature(ExtendedDeviceInfo extendedDeviceInfo)
        {
        }

        public bool UpdateProgrammingStatus(ProgrammingStatus status, ushort sessionID)
        {
            throw new NotSupportedException();
        }

        public void OpenSession(ushort sessionId, RadioOperation operation)
        {
        }

        public void CloseSession(ushort sessionId, RadioOperation operation, bool pendingDeploy)
        {
        }
    }
}
