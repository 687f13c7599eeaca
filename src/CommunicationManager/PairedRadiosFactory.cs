using System;
using System.Collections.Generic;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.Communication.TetraUtility;

namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// This is an abstract device factory for paired radios. Any device radio factory should inherit from this class. 
    /// This class implements interface IDeviceFactory.
    /// </summary>
    public abstract class PairedRadiosFactory : IDeviceFactory
    {
        /// <summary>
        /// These dependencies are stored for the concrete builder and not checked for null here.
        /// </summary>
        protected readonly ISequenceManagerFactory SequenceManagerFactory;
        protected readonly ICommunicationManager CommunicationManager;
        protected readonly ICommunicationPipeFactory CommunicationPipeFactory;

        // Creates the paired radios from the two validated profiles.
        protected abstract bool MyCreateRadio(out List<ITorlalioDevice> radioList, List<IRadioProfile> profileList);
        
        protected PairedRadiosFactory(ICommunicationManager communicationManager, ICommunicationPipeFactory communicationPipeFactory, ISequenceManagerFactory sequenceManagerFactory)
        {
            CommunicationManager = communicationManager;
            CommunicationPipeFactory = communicationPipeFactory;
            SequenceManagerFactory = sequenceManagerFactory;
        }

        /// <summary>
        /// Create radio
        /// </summary>
        /// <param name="radioList"> radio list </param>
        /// <param name="profileList">radio's profiles</param>
        /// <returns>create result</returns>
        public virtual bool CreateRadios(out List<ITorlalioDevice> radioList, List<IRadioProfile> profileList)
        {
            // The out value stays null on every failure path, so callers must check the return
            // before using radioList.
            radioList = null;
            if (profileList == null)
            {
                CommLogger logger = CommLoggerManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME);
                logger.Error("PairedRadiosFactory.CreateRadio: The profileList is empty");
                return false;
            }

            // A pair means exactly two profiles; one, three or an empty list returns false without
            // logging.
            if (profileList.Count != 2)
            {
                return false;
            }

            // Both profiles must be TetraRadioProfile, so a mixed pair is rejected even if the
            // other one is a valid profile of another kind; nothing is logged for this case.
            if ((!(profileList[0] is TetraRadioProfile)) || (!(profileList[1] is TetraRadioProfile)))
            {
                return false;
            }

            // If profileList is qualified, it will come to here.
            return MyCreateRadio(out radioList, profileList);
        }

        public string[] PIDList { get; set; }

        #region IDeviceFactory Members

        public virtual bool IsSupport(string productId)
        {
            // PIDList has no default and must be set before this is called; a null productId also
            // fails here.
            foreach (string pid in PIDList)
            {
                // The match is by substring, so a product code containing a supported PID anywhere
                // counts, and an empty entry in PIDList would match every code.
                if (productId.Contains(pid))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
