using System;
using System.ServiceModel;

namespace Garmerel.AvxPrintService
{
    /// <summary>
    /// The service behind IDataSender, one instance per Looker connection.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class DataSender : IDataSender
    {
        /// <summary>
        /// Receives each new connection's DataSender; set before the Looker starts.
        /// </summary>
        public static Action<DataSender> OnSetReceiver;

        public Action<Parameters> OnReceiveData;
        public Action OnFaulted;
        public Action OnClosed;

        private readonly IDataReceiver m_callback;

        public DataSender()
        {
            m_callback = OperationContext.Current.GetCallbackChannel<IDataReceiver>();
            ICommunicationObject channel = (ICommunicationObject)m_callback;
            channel.Faulted += (s, e) => OnFaulted?.Invoke();
            channel.Closed += (s, e) => OnClosed?.Invoke();
            OnSetReceiver?.Invoke(this);
        }

        public void SendData(Parameters pm)
        {
            OnReceiveData?.Invoke(pm);
        }

        /// <summary>
        /// Sends pm to the Looker.
        /// </summary>
        public void DoSendData(Parameters pm)
        {
            m_callback.ReceiveData(pm);
        }

        public void DoSendCommand(Parameters.ECommand c)
        {
            DoSendData(new Parameters { Command = c });
        }
    }

    /// <summary>
    /// The Looker's callback object: hands each Parameters to its handler.
    /// </summary>
    internal class DataReceiver : IDataReceiver
    {
        private readonly Action<Parameters> m_onReceive;

        public DataReceiver(Action<Parameters> onReceive)
        {
            m_onReceive = onReceive;
        }

        public void ReceiveData(Parameters pm)
        {
            m_onReceive(pm);
        }
    }
}
