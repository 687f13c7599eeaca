/*
 * Registers the communication layer's services with the StructureMap container, each as one shared
 * instance per container. Interface requests resolve to their concrete classes, and the manager
 * class also serves as its observer and manager interfaces.
 */
using StructureMap;
using Pritatro.Common.Communication.SwitchOverManager;
using Pritatro.Common.Communication.CommunicationManager;
using Pritatro.Common.Communication.CommonUtil;


namespace Pritatro.Common.Communication.Service
{
    public class CommunicationServiceRegistry : Registry
    {
        public CommunicationServiceRegistry()
        {
            ForSingletonOf<ISequenceManagerFactory>().Use<SequenceManagerFactory>();
            ForSingletonOf<ICommunicationPipeFactory>().Use<CommunicationPipeFactory>();
            ForConcreteType<TorlalioDeviceDetector>().Configure.Singleton();
            ForConcreteType<TorlalioDeviceFactory>().Configure.Singleton();
            // Registering this concrete type as a singleton lets the forwarded interfaces below
            // resolve to one shared instance.
            ForConcreteType<CommunicationManagerClass>().Configure.Singleton();
            //CommunicationManagerClass for both interfaces.
            Forward<CommunicationManagerClass, IObserver>();
            Forward<CommunicationManagerClass, ICommunicationManager>();
            
            ForConcreteType<DeviceServiceManager>().Configure.Singleton();

            // The namespace qualifier is needed because the imported namespace shares the class's
            // name.
            ForSingletonOf<ISwitchOverManager>().Use<SwitchOverManager.SwitchOverManager>();
        }
    }
}
