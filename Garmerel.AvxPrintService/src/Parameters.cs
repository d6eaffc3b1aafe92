using System.Runtime.Serialization;

namespace Garmerel.AvxPrintService
{
    /// <summary>
    /// The message AvxPrint and AvxPrintLooker send each other over the pipe.
    /// </summary>
    [DataContract]
    public class Parameters
    {
        [DataContract]
        public enum ECommand
        {
            [EnumMember] INIT,              // Looker → AvxPrint: send the paths (answered with them)
            [EnumMember] WINDOWPOSITION,    // Looker → AvxPrint: send the paths to compare
            [EnumMember] FILEPARAM,         // Looker → AvxPrint: store these paths
            [EnumMember] ADDNEW,            // Looker → AvxPrint: a new job in the spool folder
            [EnumMember] ACTIVATE,          // AvxPrint → Looker: show the window at Left, Top
            [EnumMember] QUIT,              // AvxPrint → Looker: stop (echoed back)
        }

        [DataMember]
        public ECommand Command { get; set; }
        [DataMember]
        public string FilePathName { get; set; }
        [DataMember]
        public string DataPathName { get; set; }
        [DataMember]
        public double Left { get; set; }
        [DataMember]
        public double Top { get; set; }
    }
}
