namespace Pritatro.Common.Communication.Utils
{
    using System;
    using Pritatro.Common.Communication.AmpRequest.Models;

    /// <summary>
    /// The helper class to build <see cref="HttpJobDescriptor"/> instances providing the commonly used values for properties.
    /// </summary>
    public static class JobDescriptorFactory
    {
        /// <summary>
        /// The name for the firmware package to be used.
        /// </summary>
        public const string FirmwarePackageFileName = "firmwarePackage.zip";

        /// <summary>
        /// The name for the configuration package to be used.
        /// </summary>
        public const string ConfigPackageFileName = "configPackage.zip";

        /// <summary>
        /// Builds <see cref="HttpJobDescriptor"/> instance to write firmware to the radio.
        /// </summary>
        /// <param name="userDefersAllowed">Optional specifies the number of times that the user will be allowed to defer a job from being used in some way.</param>
        /// <returns><see cref="HttpJobDescriptor"/> instance to write firmware and configuration to the radio.</returns>
        public static HttpJobDescriptor BuildJobDescriptorForWriteFirmware(int? userDefersAllowed = null)
        {
            // The firmware job is still typed WriteCodeplug. It carries both the firmware package
            // and the configuration package, in that order, under the fixed file names above.
            var jobDescriptor = new HttpJobDescriptor
            {
                JobType = JobType.WriteCodeplug,
                JobUuid = Guid.NewGuid().ToString(),
                JobContent = new JobContent
                {
                    Files = new System.Collections.Generic.List<FileDescription>
                    {
                        new FileDescription
                        {
                            FileName = FirmwarePackageFileName,
                            FileType = FileType.LoadPkg,
                        },
                        new FileDescription
                        {
                            FileName = ConfigPackageFileName,
                            FileType = FileType.Config,
                        },
                    },
                    UserDefersAllowed = 1, // the default user defers count
                },
                Action = JobAction.StopOnFailure,
            };

            // An explicit value, including 0, replaces the default. Only null keeps it.
            if (userDefersAllowed != null)
            {
                jobDescriptor.JobContent.UserDefersAllowed = userDefersAllowed.Value;
            }

            return jobDescriptor;
        }

        /// <summary>
        /// Builds <see cref="HttpJobDescriptor"/> instance to read configuration from radio.
        /// </summary>
        /// <returns><see cref="HttpJobDescriptor"/> instance to read configuration from the radio.</returns>
        public static HttpJobDescriptor BuildJobDescriptorForRead()
        {
            // A read job lists only the configuration package, which the radio is expected to fill
            // under that fixed name.
            return new HttpJobDescriptor
            {
                JobType = JobType.ReadCodeplug,
                JobUuid = Guid.NewGuid().ToString(),
                JobContent = new JobContent()
                {
                    Files = new System.Collections.Generic.List<FileDescription>
                    {
                        new FileDescription
                        {
                            FileName = ConfigPackageFileName,
                            FileType = FileType.Config,
                        },
                    },
                },
                Action = JobAction.StopOnFailure,
            };
        }

        /// <summary>
        /// Builds <see cref="HttpJobDescriptor"/> instance to reset the radio.
        /// </summary>
        /// <returns><see cref="HttpJobDescriptor"/> instance to reset the radio.</returns>
        public static HttpJobDescriptor BuildJobDescriptorForRadioReset()
        {
            // A reset job has no JobContent or files, and it uses Retry rather than StopOnFailure.
            return new HttpJobDescriptor()
            {
                JobType = JobType.DeviceCommand,
                Action = JobAction.Retry,
                JobUuid = Guid.NewGuid().ToString(),
            };
        }

        /// <summary>
        /// Builds <see cref="HttpJobDescriptor"/> instance to write codeplug to the radio.
        /// </summary>
        /// <param name="userDefersAllowed">Optional specifies the number of times that the user will be allowed to defer a job from being used in some way.</param>
        /// <returns><see cref="HttpJobDescriptor"/> instance to write configuration to the radio.</returns>
        public static HttpJobDescriptor BuildJobDescriptorForWriteCodeplug(int? userDefersAllowed = null)
        {
            // Unlike the firmware builder, no default defer count is set here. UserDefersAllowed
            // stays at whatever JobContent initializes it to, unless the caller passes a value.
            var jobDescriptor = new HttpJobDescriptor
            {
                JobType = JobType.WriteCodeplug,
                JobUuid = Guid.NewGuid().ToString(),
                JobContent = new JobContent
                {
                    Files = new System.Collections.Generic.List<FileDescription>
                    {
                        new FileDescription
                        {
                            FileName = ConfigPackageFileName,
                            FileType = FileType.Config,
                        },
                    },
                },
                Action = JobAction.StopOnFailure,
            };

            if (userDefersAllowed != null)
            {
                jobDescriptor.JobContent.UserDefersAllowed = userDefersAllowed.Value;
            }

            return jobDescriptor;
        }
    }
}
