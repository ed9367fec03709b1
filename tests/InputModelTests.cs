/*
 * Checks three record-level rules of the input model against the example Survey project. Filters
 * decide whether an entry is asked, earlier answers are carried into question text, and option
 * copies stay apart. Check builds an InputRecordCheck for one entry by pairing its definition with
 * its current value, found through ColumnsInData, and IsFiltered then judges it. Answers are set
 * straight into IeiDataValues by data column.
 */
using System.IO;
using VeldaTro.Scotland.Portable.Library;
using Xunit;

namespace VeldaTro.Scotland.Tests
{
    public class InputModelTests
    {
        /// <summary>
        /// The example project is read from the test output folder.
        /// </summary>
        public static readonly string Example = Path.Combine(System.AppContext.BaseDirectory, "Survey.json");

        static InputRecordCheck Check(StartUpInputDetails suid, InputRecordBlock irb, int iEntry, DataLog dl)
        {
            var irc = new InputRecordCheck(0, suid.Dec, suid.Iwi.IriCurrent, dl);
            // The value is looked up by data column, because entries that store no data have no
            // column.
            irc.irct = new InputRecordCheck.InputRecordCheckThis(suid.Pdp.Entries[iEntry],
                suid.Iwi.IriCurrent.IeiDataValues[irb.ColumnsInData[iEntry]]);
            return irc;
        }

        [Fact]
        public void FilterAsksOnlyWhenTheNamedAnswerIsListed()
        {
            StartUpInputDetails suid = StartUpInputDetails.FromProjectFile(Example);
            var irb = new InputRecordBlock(suid.Pdp);
            string strProject = Path.Combine(Directory.CreateTempSubdirectory("velda").FullName, "Survey.json");
            var dl = new DataLog("Review", "Serial 1", 10, strProject);
            InputEntryInfo[] aiei = suid.Iwi.IriCurrent.IeiDataValues;

            // True means the entry is skipped. With the first column unanswered entry 1 is
            // skipped, an answer of 2 lets it be asked, and 3 skips it again; entry 2 is asked.
            Assert.True(irb.IsFiltered(Check(suid, irb, 1, dl)));
            aiei[0] = new InputEntryInfo(2, InputEntryStatus.IES_Completed);
            Assert.False(irb.IsFiltered(Check(suid, irb, 1, dl)));
            aiei[0] = new InputEntryInfo(3, InputEntryStatus.IES_Completed);
            Assert.True(irb.IsFiltered(Check(suid, irb, 1, dl)));
            Assert.False(irb.IsFiltered(Check(suid, irb, 2, dl)));
            // Every filter so far could be judged, so nothing was logged.
            Assert.False(dl.HasContents);

            // ZZZEND stores no data, so a filter on it can't be judged: asked, and logged.
            suid.Pdp.Entries[2].Filter = "ZZZEND=1";
            // The checks are built again from the project after the filter changes, before it is
            // judged.
            suid.Dec = new DataEntryChecks(suid.Pdp);
            Assert.False(irb.IsFiltered(Check(suid, irb, 2, dl)));
            Assert.Equal(new[] { "Q3: " + AllTexts.ERR_Filter_NoEntry + " ZZZEND=1" }, dl.Lines);
            // The log goes to the project's path with a .log extension, opening with the two
            // heading texts and using CR LF line ends.
            Assert.Equal("Review Serial 1\r\n" + dl.Lines[0] + "\r\n", File.ReadAllText(Path.ChangeExtension(strProject, ".log")));
        }

        [Fact]
        public void CarryForwardShowsOnlyEarlierAnswers()
        {
            StartUpInputDetails suid = StartUpInputDetails.FromProjectFile(Example);
            var irb = new InputRecordBlock(suid.Pdp);
            InputRecordInfo iri = suid.Iwi.IriCurrent;
            // With nothing answered, the text comes back unchanged.
            Assert.Equal("your [Q1] [q3]", irb.CarryForwardText(iri, 2, "your [Q1] [q3]"));

            iri.IeiDataValues[0] = new InputEntryInfo(2, InputEntryStatus.IES_Completed);
            iri.IeiDataValues[2] = new InputEntryInfo(4, InputEntryStatus.IES_Completed);
            // At entry 2, [Q1] becomes the response text for value 2, "flat". [q3] names entry 2
            // itself, which is not earlier, and [Q9] names no entry, so both stay as written.
            Assert.Equal("your flat [q3] [Q9]", irb.CarryForwardText(iri, 2, "your [Q1] [q3] [Q9]"));
            // At entry 4, Q3 is earlier and matches the lower-case [q3], so its value 4 appears.
            Assert.Equal("flat 4", irb.CarryForwardText(iri, 4, "[Q1] [q3]"));
        }

        [Fact]
        public void ClonedOptionsStayApartUntilCopied()
        {
            InputWindowOptions iwo = StartUpInputDetails.FromProjectFile(Example).Iwo;
            // The clone gets its own Ifo, so changes to it leave the original alone.
            InputWindowOptions iwoNew = iwo.Clone();
            iwoNew.Ifo.ShowZZZ = true;
            iwoNew.Ifo.ShowResponseKeys = false;
            iwoNew.Ifo.AllowChangeShowZZZ = false;
            Assert.False(iwo.Ifo.ShowZZZ);
            Assert.True(iwo.Ifo.ShowResponseKeys);

            // CopyShowTo carries over the show settings but not AllowChangeShowZZZ.
            iwoNew.CopyShowTo(iwo);
            Assert.True(iwo.Ifo.ShowZZZ);
            Assert.False(iwo.Ifo.ShowResponseKeys);
            Assert.True(iwo.Ifo.AllowChangeShowZZZ);
        }
    }
}
