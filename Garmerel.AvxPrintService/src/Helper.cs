using System;
using System.ServiceModel;

namespace Garmerel.AvxPrintService
{
    /// <summary>
    /// Both ends of the named pipe between AvxPrint and AvxPrintLooker.
    /// </summary>
    public static class Helper
    {
        private const string Address = "net.pipe://localhost/Garmerel.AvxPrintService/DataSender";

        /// <summary>
        /// AvxPrint's end. Opened on the UI thread, its operations run on that thread.
        /// </summary>
        public static ServiceHost CreateServiceHost()
        {
            ServiceHost host = new ServiceHost(typeof(DataSender));
            host.AddServiceEndpoint(typeof(IDataSender), new NetNamedPipeBinding(), Address);
            return host;
        }

        /// <summary>
        /// The Looker's end; onReceive gets each Parameters that AvxPrint sends.
        /// </summary>
        public static DuplexChannelFactory<IDataSender> CreatePipeFactory(Action<Parameters> onReceive)
        {
            return new DuplexChannelFactory<IDataSender>(new InstanceContext(new DataReceiver(onReceive)),
                new NetNamedPipeBinding(), new EndpointAddress(Address));
        }
    }
}
