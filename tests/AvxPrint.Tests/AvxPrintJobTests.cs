/*
 * Checks that a captured printer job is parsed into a command list, laid out as pages, dumped as
 * Shift_JIS text and summarised as a list entry, and that the template list and tray icon resource
 * load. Each test builds its own job bytes with Jobs and deletes any temporary file in a finally
 * block.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Garmerel.AvxPrint;
using Xunit;

namespace AvxPrint.Tests
{
    public class AvxPrintJobTests
    {
        [Fact]
        public void ViewingAJobParsesAndLaysItOutAsPages()
        {
            PL201 p2 = Jobs.Parse(Jobs.Sample());

            // The NPDL header is skipped whole, its last LF included.
            Assert.Equal(new[] {
                EPL201.FS_d160, EPL201.PrintA, EPL201.PrintA, EPL201.CR, EPL201.LF,
                EPL201.ESC_K, EPL201.PrintK, EPL201.ESC_H, EPL201.FF, EPL201.PrintA, EPL201.End },
                p2.dt.Select(n => n.Code).ToArray());
            // Index 6 is the PrintK node, where kanji 0x3021 becomes 亜.
            Assert.Equal('亜', p2.dt[6].c);

            var pages = new PL201Pages(p2.dt);
            // CalcPages has to run before Keys, the pages or Description are read.
            pages.CalcPages();
            Assert.True(pages.Is201EMode);
            Assert.Equal(new[] { 0, 1 }, pages.Keys.ToArray());
            // Each half-width character advances 16 columns, CR LF returns to column 0 one 20-row
            // line down, and FF starts page 1.
            Assert.Equal(new[] { "A 0 0", "B 16 0", "亜 0 20" }, pages[0].Select(t => $"{t.Char} {t.Column} {t.Row}").ToArray());
            Assert.Equal(new[] { "C 0 0" }, pages[1].Select(t => $"{t.Char} {t.Column} {t.Row}").ToArray());
            // The page holding only C spans one 16-column character and one 20-row line.
            Assert.Equal(16, pages[1].ColCount);
            Assert.Equal(20, pages[1].RowCount);
            // Only AB appears, so the kanji on page 0's second line is not part of it.
            Assert.Equal("AB", pages.Description);
            Assert.True(pages.IsPrintable);
        }

        [Fact]
        public void TheTextDumpWritesOneLinePerCommandInShiftJis()
        {
            PL201 p2 = Jobs.Parse(Jobs.Sample());
            string path = Path.GetTempFileName();
            try
            {
                p2.WriteToText(path, ";title");
                string[] lines = File.ReadAllLines(path, Encoding.GetEncoding("shift_jis"));

                // One title line plus one line per parsed node, with End included.
                Assert.Equal(1 + p2.dt.Count, lines.Length);
                Assert.Equal(";title", lines[0]);
                // Bytes are padded to the longest command (FS d160. = 6 bytes).
                Assert.Equal("00000036  0A                 LF 20                                   ; 改行", lines[5]);
                // Offsets are hex file positions: the 45-byte NPDL header plus the 6-byte FS d160.
                // put A at 0x33, LF at 0x36 and the kanji at 0x39.
                Assert.Equal("00000039  30 21              PrintK '亜'                             ; 漢字印字", lines[7]);
                // End has no bytes, only padding, and sits at 0x3F, where the trailer begins.
                Assert.StartsWith("0000003F" + new string(' ', 21) + "End ", lines[11]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void AListEntryShowsTheFileNameSizeAndCaption()
        {
            string path = Path.Combine(Path.GetTempPath(), "20261213120000000.prn");
            // The 1200-character tail makes the job 1310 bytes, so the size needs a thousands
            // group.
            byte[] job = Jobs.Sample(new string('C', 1200));
            File.WriteAllBytes(path, job);
            try
            {
                var apd = new AvxPrintData(path);
                Assert.Equal("20261213120000000.prn", apd.ShortName);
                // The expected string is built as thousands, a comma and a zero-padded remainder,
                // giving "1,310 バイト".
                Assert.Equal($"{job.Length / 1000},{job.Length % 1000:000} バイト", apd.SizeString0);
                Assert.Equal("AB", apd.Description);

                File.WriteAllBytes(path, new byte[] { 0x1B, 0x99, 0x00 });
                // An unparsable file gives an empty Description instead of throwing.
                Assert.Equal("", new AvxPrintData(path).Description);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void TheTemplateListReadsAndWritesItsText()
        {
            var kavc = new KeyAndValueCollectionVm();
            // The trailing tab yields one entry whose value is empty.
            kavc.Text = "無し\t";
            Assert.Single(kavc);
            Assert.Equal("無し", kavc[0].Key);
            Assert.Equal("", kavc[0].Value);

            kavc.AddItem("Form", @"C:\form.png");
            // Entries are joined with CRLF as key, tab, value, and the tab is kept even when the
            // value is empty.
            Assert.Equal("無し\t\r\nForm\tC:\\form.png", kavc.Text);

            kavc[0].Swap(kavc[1]);
            Assert.Equal("Form\tC:\\form.png\r\n無し\t", kavc.Text);

            kavc.Text = "A\ta.png\r\nB\tb.png";
            Assert.Equal(new[] { "A", "B" }, kavc.Select(k => k.Key).ToArray());
            Assert.Equal("b.png", kavc[1].Value);
        }

        [Fact]
        public void TheTrayIconLoadsFromTheProgramsResources()
        {
            // MainWindow's constructor reads Properties.Resources.AvxPrint for the tray.
            var resources = typeof(AvxPrintData).Assembly.GetType("Garmerel.AvxPrint.Properties.Resources", true);
            // The resource property is static and non-public, so it is read by reflection.
            object icon = resources.GetProperty("AvxPrint", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.IsType<Icon>(icon);
        }
    }
}
