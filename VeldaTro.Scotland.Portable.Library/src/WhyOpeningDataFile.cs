/*
 * Lists the reasons a data file may be opened, as enum members numbered implicitly from zero.
 */
namespace VeldaTro.Scotland.Portable.Library
{
    public enum WhyOpeningDataFile
    {
        /// <summary>
        /// Unknown is zero, so an unassigned value of this enum reads as Unknown.
        /// </summary>
        Unknown,
        AnalysisMake,
        TripleSExport,
        SPSSExportProject,
        SPSSExportSingles,
        SPSSExportSpread,
        MultiToSingleExport,
        TextToVariables,
        MultiCombinations,
        CodingFileExport,
        ToAnother,
        Combinations
    }
}
