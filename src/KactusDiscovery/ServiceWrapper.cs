using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel to the application server: the binding and contract come from the client
    /// endpoint named in the host program's config file, the address from remoteAddress.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel;
        public ChannelFactory<T> Factory;

        public ServiceWrapper(string endpointConfigurationName, string remoteAddress)
        {
            Factory = new ChannelFactory<T>(endpointConfigurationName, new EndpointAddress(remoteAddress));
            KnownTypesSerializerBehavior.ApplyTo(Factory.Endpoint.Contract);
            try
            {
                Channel = Factory.CreateChannel();
            }
            catch (SocketException e)
            {
                Channel = (T)new UnreachableChannel(e).GetTransparentProxy();
            }
        }

        /// <summary>
        /// Mono's net.tcp channel connects as it is created, where .NET connects on the first call.
        /// When the server can't be reached, this channel takes the real one's place: each call
        /// throws EndpointNotFoundException, as the first call does on .NET, and it reports itself
        /// faulted.
        /// </summary>
        class UnreachableChannel : RealProxy, IRemotingTypeInfo
        {
            readonly SocketException error;

            public UnreachableChannel(SocketException error) : base(typeof(T))
            {
                this.error = error;
            }

            public string TypeName { get; set; }

            public bool CanCastTo(Type fromType, object o)
            {
                return true;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                if (call.MethodName == "get_State")
                    return new ReturnMessage(CommunicationState.Faulted, null, 0, null, call);
                if (call.MethodName == "Abort")
                    return new ReturnMessage(null, null, 0, null, call);
                return new ReturnMessage(new EndpointNotFoundException(error.Message, error), call);
            }
        }
    }

    /// <summary>
    /// Mono's WCF does not hand an operation's [ServiceKnownType] types to its serializer, so an
    /// object[] inside an object parameter or result fails to serialize. This behaviour passes the
    /// types that the contract declares for the operation.
    /// </summary>
    public class KnownTypesSerializerBehavior : DataContractSerializerOperationBehavior
    {
        readonly OperationDescription operation;

        public KnownTypesSerializerBehavior(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, operation.KnownTypes);
        }

        public static void ApplyTo(ContractDescription contract)
        {
            foreach (var operation in contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesSerializerBehavior(operation));
            }
        }
    }
}
