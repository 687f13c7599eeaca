/*
 * Provides the shared part of a device factory: it keeps the three collaborators handed to it,
 * turns one or two radio profiles into devices through the subclass's CreateRadio, and checks
 * product ids against PIDList.
 */
using System.Collections.Generic;
using Pritatro.Common.Communication.CommunicationManager;

namespace Pritatro.Common.Communication
{
    public abstract class DeviceFactoryBase : IDeviceFactory
    {
        protected readonly ISequenceManagerFactory SequenceManagerFactory;
        protected readonly ICommunicationManager CommunicationManager;
        protected readonly ICommunicationPipeFactory CommunicationPipeFactory;

        public string[] PIDList { get; set; }

        protected abstract bool CreateRadio(out ITorlalioDevice radio, IRadioProfile hwProfile);

        protected DeviceFactoryBase(ICommunicationManager communicationManager, ICommunicationPipeFactory communicationPipeFactory, ISequenceManagerFactory sequenceManagerFactory)
        {
            CommunicationManager = communicationManager;
            CommunicationPipeFactory = communicationPipeFactory;
            SequenceManagerFactory = sequenceManagerFactory;
        }

        public virtual bool CreateRadios(out List<ITorlalioDevice> radioList, List<IRadioProfile> hwProfileList)
        {
            radioList = new List<ITorlalioDevice>();

            // Any other count, including an empty list, returns false with an empty radioList; a
            // null list throws NullReferenceException.
            if (hwProfileList.Count != 1 && hwProfileList.Count != 2)
            {
                return false;
            }
            
            ITorlalioDevice radio;
            bool success = false;
            foreach (IRadioProfile profile in hwProfileList)
            {
                success = CreateRadio(out radio, profile);

                // The loop stops at the first failure and returns false, but radios created before
                // it stay in radioList; with two profiles and a failing second one, the list holds
                // one radio.
                if (!success)
                {
                    break;
                }

                // A successful call may yield no radio; it is skipped and still counts as success.
                if (radio == null)
                {
                    continue;
                }

                radioList.Add(radio);
            }

            return success;
        }

        public virtual bool IsSupport(string productId)
        {
            foreach (string pid in PIDList)
            {
                if (productId.Equals(pid))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
