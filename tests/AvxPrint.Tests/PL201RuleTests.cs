using System.Linq;
using Garmerel.AvxPrint;
using Xunit;

namespace AvxPrint.Tests
{
    public class PL201RuleTests
    {
        [Fact]
        public void BothHeaderFormsSetTheStartAndOnlyAHeaderLetsTheTrailerBeCut()
        {
            // JOB USER="..." form: parsing starts right after ENTER LANGUAGE=DEFAULT.
            var user = Jobs.Parse(Jobs.Bytes(Jobs.UserHeader, "A", Jobs.Trailer));
            Assert.Equal(Jobs.UserHeader.Length, user.dt[0].index);
            Assert.Equal(Jobs.Trailer.Length, user.m_lastCut);
            Assert.Equal(new[] { EPL201.PrintA, EPL201.End }, user.dt.Select(n => n.Code).ToArray());

            // NPDL form without a trailer: parsing starts right after its last LF and nothing is cut.
            var npdl = Jobs.Parse(Jobs.Bytes(Jobs.NpdlHeader, "ABCD"));
            Assert.Equal(0, npdl.m_lastCut);
            Assert.Equal(Jobs.NpdlHeader.Length, npdl.dt[0].index);
            Assert.Equal(new[] { EPL201.PrintA, EPL201.PrintA, EPL201.PrintA, EPL201.PrintA, EPL201.End },
                npdl.dt.Select(n => n.Code).ToArray());

            // No header: the trailer stays in the parse region.
            var bare = new PL201(Jobs.Bytes("A", Jobs.Trailer));
            Assert.Equal(0, bare.m_index);
            Assert.Equal(0, bare.m_lastCut);
        }

        [Fact]
        public void MalformedSequencesThrowPL201Exception()
        {
            Assert.Throws<PL201Exception>(() => Jobs.Parse(Jobs.Bytes(0x1B, 0x99)));
            Assert.Throws<PL201Exception>(() => Jobs.Parse(Jobs.Bytes(0x1B, "_3")));
            Assert.Throws<PL201Exception>(() => Jobs.Parse(Jobs.Bytes(0x1C, 0x99)));
            Assert.Throws<PL201Exception>(() => Jobs.Parse(Jobs.Bytes(0x1C, "d123.")));
            Assert.Throws<PL201Exception>(() => Jobs.Parse(Jobs.Bytes(0x1F, 0x05)));
            // A command cut short by the end of the data.
            Assert.Throws<PL201Exception>(() => Jobs.Parse(Jobs.Bytes(0x1B, "T1")));
        }

        [Fact]
        public void KanjiRowsMapToFullWidthAndBoxCharacters()
        {
            var p2 = Jobs.Parse(Jobs.Bytes(0x1B, "K", 0x29, 0x21, 0x2A, 0x21, 0x2B, 0x24, 0x2C, 0x30, 0x30, 0x21));
            Assert.Equal(new[] { "PrintH！", "PrintH。", "PrintH─", "PrintK┌", "PrintK亜" },
                p2.dt.Where(n => n.c.HasValue).Select(n => $"{n.Code}{n.c}").ToArray());

            // A two-byte half-width character advances half a kanji.
            var pages = Jobs.Layout(0x1B, "K", 0x29, 0x21, 0x30, 0x21, 0x30, 0x21);
            Assert.Equal(new[] { 0, 12, 36 }, pages[0].Select(t => t.Column).ToArray());
        }

        [Fact]
        public void ScaleAndLineCommandsMoveTheLayout()
        {
            // ESC e 21: height 2, width 1; US 2 skips two scaled lines; FS m 1/1,2/1: height 1,
            // width 2; US 66 is ignored.
            var pages = Jobs.Layout(0x1B, "e21", "A", 0x0A, "B", 0x1F, 0x12, "C",
                0x1C, "m1/1,2/1.", 0x0D, "DE", 0x1F, 0x52, "F");
            Assert.Equal(new[] { "A 0 0 1x2", "B 16 40 1x2", "C 32 120 1x2", "D 0 120 2x1", "E 32 120 2x1", "F 64 120 2x1" },
                pages[0].Select(t => $"{t.Char} {t.Column} {t.Row} {t.ScaleX}x{t.ScaleY}").ToArray());

            // FS t 12. raises what follows by 12 rows.
            pages = Jobs.Layout(0x0A, "A", 0x1C, "t12.", "B");
            Assert.Equal(new[] { "A 0 20", "B 16 8" }, pages[0].Select(t => $"{t.Char} {t.Column} {t.Row}").ToArray());
        }
    }
}
