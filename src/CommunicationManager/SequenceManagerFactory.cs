using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.Parameters;

namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// Sequence manager factory class
    /// </summary>
    public class SequenceManagerFactory : ISequenceManagerFactory
    {
        /// <summary>
        /// Constructor - scans the supplied creators and creates a dictionary of all of the initializer attributes and associated creator
        /// </summary>
        /// <param name="creators"></param>
        public SequenceManagerFactory(IEnumerable<ISequenceManagerCreator> creators)
        {
            // A creator with several Initializer attributes gets one entry per attribute, and a
            // creator with none can never be found. Two equal attributes make ToDictionary throw
            // here, when the factory is constructed, rather than later at lookup.
            _creators = creators
                        .SelectMany(creator =>
                        {
                            return creator.GetType().GetCustomAttributes<InitializerAttribute>()
                                .Select(attribute =>
                                        {
                                            return new
                                            {
                                                creator = creator,
                                                attribute = attribute
                                            };
                                        });
                        })
                        .ToDictionary(tuple => tuple.attribute, tuple => tuple.creator);
        }

        /// <summary>
        /// Interface method to create a SequenceManager based on the device info and radio operation
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <param name="operation"></param>
        /// <param name="iCommPipe"></param>
        /// <param name="sessionParameter"></param>
        /// <returns></returns>
        public ISequenceManager CreateSequenceManager(DeviceInfo deviceInfo,
               RadioOperation operation, 
               ICommunicationPipe iCommPipe,
               SessionParameter sessionParameter)
        {
            var creator = FindSequenceManagerCreator(deviceInfo, operation);

            return creator.Create(iCommPipe, deviceInfo, sessionParameter, operation);
        }

        /// <summary>
        /// Searches the creators for an attribute that matches the supplied parameters
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <param name="operation"></param>
        /// <returns>instance of an ISequenceManagerCreator type that matches the attribute</returns>
        private ISequenceManagerCreator FindSequenceManagerCreator(DeviceInfo deviceInfo, RadioOperation operation)
        {
            var attrToMatch = new InitializerAttribute(
                deviceInfo.ConnectionInfo.ConnectionType,
                deviceInfo.Family,
                deviceInfo.RadioStorage,
                operation);

            try
            {
                // Keys are compared with Match instead of dictionary lookup, so this is a linear
                // scan over every entry. SingleOrDefault throws InvalidOperationException when
                // more than one attribute matches, and the catch below handles that.
                var keyValue = _creators.SingleOrDefault(x => x.Key.Match(attrToMatch));
                // A default KeyValuePair has a null key and value, which here means that no
                // creator matched.
                if (keyValue.Equals(default(KeyValuePair<InitializerAttribute, ISequenceManagerCreator>)))
                {
                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationErrorCode.SequenceManagerNotFound);
                }

                return keyValue.Value;
            }
            catch (InvalidOperationException)
            {   // it may be we found duplicate reader/writers, let the caller handle this.
                // More than one match is reported as a duplicate so that the caller can tell it
                // apart from SequenceManagerNotFound.
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationErrorCode.DuplicateSequenceManager);
            }
        }

        private readonly Dictionary<InitializerAttribute, ISequenceManagerCreator> _creators;
    }
}
