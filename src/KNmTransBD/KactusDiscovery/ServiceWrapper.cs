using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Abre el canal WCF hacia el servidor de aplicaciones Kactus que atiende el contrato T.
    /// </summary>
    public class ServiceWrapper<T>
    {
        #region Public Method
        /// <param name="host">Host del servidor de aplicaciones.</param>
        /// <param name="port">Puerto TCP del servidor de aplicaciones.</param>
        public ServiceWrapper(string host, string port)
        {
            // IKNmTransWCF se publica como net.tcp://host:puerto/KNmTransWCF
            string servicio = typeof(T).Name.Substring(1);
            // Substring(1) drops the contract name's first letter, e.g. IKNmTransWCF gives
            // KNmTransWCF. The binding, SecurityMode.None included, must match the server
            // endpoint's.
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), "net.tcp://" + host + ":" + port + "/" + servicio);
            // Has to run before CreateChannel. Creating the channel opens the factory, and
            // operation behaviors added after that are not applied.
            ConocerArreglos(factory.Endpoint);
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }

        /// <summary>
        /// Mono no aplica [ServiceKnownType(typeof(object[]))]: cada operación recibe un serializador
        /// que conoce object[], para que los arreglos variantes viajen dentro de valores object.
        /// </summary>
        public static void ConocerArreglos(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operacion in endpoint.Contract.Operations)
            {
                // Removing the default serializer behavior first leaves only one per operation.
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorArreglos(operacion));
            }
        }
        #endregion

        #region Serializer
        private class SerializadorArreglos : DataContractSerializerOperationBehavior
        {
            public SerializadorArreglos(OperationDescription operacion) : base(operacion)
            {
            }

            public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
            {
                // Copied so that the list passed in is not changed.
                List<Type> tipos = new List<Type>(knownTypes);
                tipos.Add(typeof(object[]));
                return new DataContractSerializer(type, name, ns, tipos);
            }
        }
        #endregion
    }
}
