/*
 * Base class for device factories that build exactly one radio from exactly one profile.
 * CreateRadios checks the profile list, passes its only entry to the subclass's MyCreateRadio, and
 * wraps any device produced in a new list. IsSupport answers whether a product ID contains any
 * substring from PIDList.
 */
using System.Collections.Generic;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.Communication.TetraUtility;

namespace Pritatro.Common.Communication.CommunicationManager
{
    public abstract class SingleRadioFactory : IDeviceFactory
    {
        /// <summary>
        /// Set once by the constructor and left for subclasses to use when building devices.
        /// </summary>
        protected readonly ISequenceManagerFactory SequenceManagerFactory;
        protected readonly ICommunicationManager CommunicationManager;
        protected readonly ICommunicationPipeFactory CommunicationPipeFactory;

        /// <summary>
        /// Subclass hook that builds a single device. The returned flag and the out device are
        /// handled independently, so a device can be kept even when the flag is false.
        /// </summary>
        protected abstract bool MyCreateRadio(out ITorlalioDevice radio, IRadioProfile hwProfile);

        protected SingleRadioFactory(ICommunicationManager communicationManager, ICommunicationPipeFactory communicationPipeFactory, ISequenceManagerFactory sequenceManagerFactory)
        {
            CommunicationManager = communicationManager;
            CommunicationPipeFactory = communicationPipeFactory;
            SequenceManagerFactory = sequenceManagerFactory;
        }

        /// <summary>
        /// Create radio(s).
        /// </summary>
        /// <param name="radioList">radio object list, should be empty when input</param>
        /// <param name="profileList">the profile list to support the above radio list</param>
        /// <returns>if operation successfully</returns>
        public virtual bool CreateRadios(out List<ITorlalioDevice> radioList, List<IRadioProfile> profileList)
        {
            // The out list is always a new list, so failure paths hand back an empty list rather
            // than null.
            radioList = new List<ITorlalioDevice>();
            if (null == profileList)
            {
                CommLoggerManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("SingleRadioFactory.CreateRadio: The profileList is empty");
                return false;
            }

            // An empty list or a list with two or more profiles fails without logging, unlike the
            // null case above.
            if (profileList.Count != 1)
            {
                return false;
            }

            ITorlalioDevice radio;
            bool ret = MyCreateRadio(out radio, profileList[0]);

            // A null device leaves the list empty, but MyCreateRadio's flag is still returned
            // unchanged.
            if (null != radio)
            {
                radioList.Add(radio);
            }

            return ret;
        }

        public string[] PIDList { get; set; }

        /// <summary>
        /// Matching is by substring: with PIDList {"BC"}, the ID "ABC1" is supported. An empty
        /// PIDList gives false. A null PIDList or a null productId with a non-empty list throws
        /// NullReferenceException.
        /// </summary>
        public virtual bool IsSupport(string productId)
        {
            foreach (string pid in PIDList)
            {
                if (productId.Contains(pid))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
