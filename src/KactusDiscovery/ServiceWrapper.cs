using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Crea el Channel WCF net.tcp con sesión hacia un servicio del servidor de aplicaciones
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// Constructor de la clase
        /// </summary>
        /// <param name="appServer">Servidor de aplicaciones: host:puerto</param>
        /// <param name="serviceName">Nombre del servicio</param>
        public ServiceWrapper(string appServer, string serviceName)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + appServer + "/" + serviceName));

            // The factory is not kept. The channel opens implicitly on its first operation.
            Channel = factory.CreateChannel();
        }

        /// <summary>
        /// Channel creado hacia el servicio
        /// </summary>
        public T Channel { get; private set; }
    }
}
