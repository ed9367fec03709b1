/*
 * Checks that the example Survey project is read into a complete session, and that a record's
 * answers turn into a data line for each file type and back. The round trip works on a temporary
 * copy of the project and opens real managed files through the EngineTests helpers. It saves the
 * line as a new record, reads it back and parses it into a new record.
 */
using System;
using System.IO;
using System.Linq;
using VeldaTro.Scotland.Portable.Library;
using Xunit;

namespace VeldaTro.Scotland.Tests
{
    public class ProjectTests
    {
        [Fact]
        public void ExampleProjectIsReadIntoASession()
        {
            StartUpInputDetails suid = StartUpInputDetails.FromProjectFile(InputModelTests.Example);

            Assert.Equal("Survey", suid.Pdp.strStudyName);
            Assert.Equal(InputModelTests.Example, suid.Pdp.FullPath);
            Assert.Equal(Environment.UserName, suid.Iwo.Isd.StrUserName);
            Assert.Equal(new[] { "Q1", "Q2", "Q3", "ZZZEND", "ZZZQUALITY" }, suid.Pdp.Entries.Select(ed => ed.Name));
            Assert.Equal("flat", suid.Pdp.Entries[0].Responses[2]);
            // ZZZEND stores no data, so it has no column (-1) and ZZZQUALITY takes column 3; that
            // is why IeiDataValues has four places.
            Assert.Equal(new[] { 0, 1, 2, -1, 3 }, new InputRecordBlock(suid.Pdp).ColumnsInData);
            Assert.Equal(4, suid.Iwi.IriCurrent.IeiDataValues.Length);
            // IndexRandomZZZEND is ZZZEND's position in Entries.
            Assert.Equal(3, suid.Iwi.IriCurrent.IndexRandomZZZEND);
            // The header puts Serial first, then each entry that stores data.
            Assert.Equal("Serial,Q1,Q2,Q3,ZZZQUALITY", suid.Drb.OutputCSVHeaderToString());
            Assert.True(suid.Iwo.Ifo.IsManaged);
            Assert.Equal(InputDataFileType.DataSpread, suid.Iwo.Ifo.Idft);
            Assert.Equal(InputModeInUse.ManagedKeyboardSavePartial, suid.Imiu);
        }

        [Theory]
        [InlineData("DataSpread", "12,2,,5,1")]
        [InlineData("Ascii", "   122   51")]
        public void RecordValuesGoToALineAndBack(string strType, string strLine)
        {
            string strFolder = Directory.CreateTempSubdirectory("velda").FullName;
            // A copy in a new folder keeps the data files this test creates apart from the
            // example.
            File.Copy(InputModelTests.Example, Path.Combine(strFolder, "Survey.json"));
            StartUpInputDetails suid = StartUpInputDetails.FromProjectFile(Path.Combine(strFolder, "Survey.json"));
            suid.Iwo.Ifo.Idft = Enum.Parse<InputDataFileType>(strType);
            EngineTests.Open(suid);
            InputEntryInfo[] aiei = suid.Iwi.IriCurrent.IeiDataValues;
            aiei[0] = new InputEntryInfo(2, InputEntryStatus.IES_Completed);
            // Values are set by data column: Q1 is 2, Q3 is 5 and ZZZQUALITY is 1, while Q2 stays
            // empty.
            aiei[2] = new InputEntryInfo(5, InputEntryStatus.IES_Completed);
            aiei[3] = new InputEntryInfo(1, InputEntryStatus.IES_Completed);

            // This is set before PutValuesToLine runs, because the argument is built before
            // AddRecord sets the serial and the line carries it.
            suid.SerialNumberInUse = 12;
            EngineTests.AddRecord(suid, 12, InputTools.PutValuesToLine(suid));
            suid.SerialNumbersInManaged.Add(12, new SerialNumberInManaged() { SerialNumber = 12, SlotNumber = suid.SlotNumberInUse });
            string strRecord = EngineTests.ReadBack(suid, 12);
            // In CSV the empty Q2 becomes an empty field: serial 12, then 2, nothing, 5 and 1.
            Assert.Equal(strLine, strRecord);

            // A new record makes sure every value comes from parsing the line.
            suid.Iwi.IriCurrent = new InputRecordInfo(suid.Pdp);
            Assert.True(InputTools.GetValuesFromLine(suid, strRecord));
            // The empty field reads back as 0 with status IES_Empty.
            Assert.Equal(new[] { "2 IES_Completed", "0 IES_Empty", "5 IES_Completed", "1 IES_Completed" },
                suid.Iwi.IriCurrent.IeiDataValues.Select(iei => iei.ievCurrent + " " + iei.iesCurrent));
            Assert.Equal(12, InputManagedTools.GetSerialFromLine(suid, strRecord));
            InputManagedTools.CloseManagedDataFiles(suid);
        }
    }
}
