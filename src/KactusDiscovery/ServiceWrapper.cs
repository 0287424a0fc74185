namespace KactusDiscovery
{
    using System;
    using System.ServiceModel;

    /// <summary>Cliente WCF de un servicio del servidor de aplicaciones Kactus.</summary>
    public class ServiceWrapper<T>
    {
        #region Constructors

        public ServiceWrapper(String host, String port)
        {
            var _address = new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name.Substring(1));
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), _address).CreateChannel();
        }

        #endregion

        #region Public Properties

        public T Channel { get; }

        #endregion
    }
}
