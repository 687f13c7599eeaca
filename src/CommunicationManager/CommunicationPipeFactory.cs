/*
 * Maps device and operation parameters to the creator object that builds a communication pipe.
 * Creators are indexed once by every InitializerAttribute on their class. A lookup builds an
 * attribute from the device and operation and demands exactly one registered attribute whose flags
 * cover it. Finding none or several raises distinct communication exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Parameters;

namespace Pritatro.Common.Communication.CommunicationManager
{
    public class CommunicationPipeFactory : ICommunicationPipeFactory
    {
        private readonly Dictionary<InitializerAttribute, ICommunicationPipeCreator> _creators;

        public CommunicationPipeFactory(IEnumerable<ICommunicationPipeCreator> creators)
        {
            // There is one entry per attribute, so a creator with several attributes appears
            // several times. Attributes compare by field values, so two identical attributes make
            // ToDictionary throw.
            _creators =
                creators.SelectMany(creator => creator.GetType().GetCustomAttributes<InitializerAttribute>(),
                    (creator, attribute) => new {creator, attribute}).ToDictionary(tuple => tuple.attribute,
                        tuple => tuple.creator);
        }
        public CommunicationPipe.ICommunicationPipe CreateCommunicationPipe(DeviceInfo deviceInfo, RadioOperation operation)
        {
            var creator = FindCommunicationPipeCreator(deviceInfo, operation);

            return creator.Create(deviceInfo);
        }

        public ICommunicationPipeCreator FindCommunicationPipeCreator(DeviceInfo deviceInfo, RadioOperation operation)
        {
            // Arguments follow the attribute constructor order, with storage before operation.
            var attrToMatch =
                new InitializerAttribute(deviceInfo.ConnectionInfo.ConnectionType, deviceInfo.Family,
                    deviceInfo.RadioStorage, operation);

            try
            {
                // SingleOrDefault throws InvalidOperationException when two or more entries match,
                // even if they belong to the same creator, and that case lands in the catch below.
                var creatorPair =
                    _creators.SingleOrDefault(x => x.Key.Match(attrToMatch));

                if (creatorPair.Equals(default (KeyValuePair<InitializerAttribute, ICommunicationPipeCreator>)))
                {
                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.
                        CommonCommunicationErrorCode.
                        ERR_COMMON_COMMUNICATION_FACTORY_NO_PIPE_FOUND_DUE_TO_TUPLE_ERROR);
                }
                return creatorPair.Value;
            }
            catch (InvalidOperationException)
            {
                throw
                    new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.
                        CommonCommunicationErrorCode.ERR_COMMON_COMMUNICATION_FACTORY_NO_PIPE_FOUND_DUE_TO_MULTI_PIPES);
            }
        }
    }
}
