using System.Collections.Generic;
using System.Linq;
using System.Text;
using Garmerel.AvxPrint;

namespace AvxPrint.Tests
{
    /// <summary>
    /// Builds captured printer jobs and parses them as MainWindow.DoFileChanged does.
    /// </summary>
    static class Jobs
    {
        public const string NpdlHeader = "\u001b%-12345X@PJL JOB\r\n@PJL ENTER LANGUAGE=NPDL\r\n";
        public const string UserHeader = "\u001b%-12345X@PJL JOB USER=\"someone\"\r\n@PJL ENTER LANGUAGE=DEFAULT\r\n";
        public const string Trailer = "\u001b%-12345X@PJL EOJ\r\n@PJL ENTER LANGUAGE=DEFAULT\r\n";

        public static byte[] Bytes(params object[] parts)
        {
            var bytes = new List<byte>();
            foreach (object part in parts)
            {
                if (part is string s) bytes.AddRange(Encoding.ASCII.GetBytes(s));
                else if (part is byte[] b) bytes.AddRange(b);
                else bytes.Add((byte)(int)part);
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// NPDL header, FS d160., "AB", CR LF, ESC K, kanji 0x3021, ESC H, FF, the tail, trailer.
        /// </summary>
        public static byte[] Sample(string tail = "C")
        {
            return Bytes(NpdlHeader, 0x1C, "d160.", "AB", 0x0D, 0x0A, 0x1B, "K", 0x30, 0x21, 0x1B, "H", 0x0C, tail, Trailer);
        }

        public static PL201 Parse(byte[] buf)
        {
            var p2 = new PL201(buf);
            PL201N pn;
            do
            {
                pn = p2.Parse();
                p2.dt.Add(pn);
            } while (pn.Code != EPL201.End);
            return p2;
        }

        /// <summary>
        /// Parses a body in 201E mode, so that CalcPages does not read the settings.
        /// </summary>
        public static PL201Pages Layout(params object[] body)
        {
            var pages = new PL201Pages(Parse(Bytes(new object[] { 0x1C, "d160." }.Concat(body).ToArray())).dt);
            pages.CalcPages();
            return pages;
        }
    }
}
