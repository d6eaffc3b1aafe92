using System.ServiceModel;

namespace Garmerel.AvxPrintService
{
    /// <summary>
    /// AvxPrint's service; the Looker calls it. One-way both ways, since each side sends from
    /// inside the other's call.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IDataReceiver), SessionMode = SessionMode.Required)]
    public interface IDataSender
    {
        [OperationContract(IsOneWay = true)]
        void SendData(Parameters pm);
    }

    /// <summary>
    /// The Looker's callback; AvxPrint calls it.
    /// </summary>
    public interface IDataReceiver
    {
        [OperationContract(IsOneWay = true)]
        void ReceiveData(Parameters pm);
    }
}
