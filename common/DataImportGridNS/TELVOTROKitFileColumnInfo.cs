using System;
using System.Linq;
using ProteomicsTools.Data;

namespace DataImportGridNS
{
    /// <summary>
    /// The synonym handler of kit file column headers: each EnumMTFKeys name is a keyword that stands for
    /// itself. One instance serves all kits.
    /// </summary>
    public class TELVOTROKitFileColumnInfo : SynonymeHandler
    {
        private static TELVOTROKitFileColumnInfo instance;

        private TELVOTROKitFileColumnInfo()
        {
            this.keywords = Enum.GetNames(typeof(TransitionMeasurement.EnumMTFKeys));
            this.synonymes = this.keywords.Select(keyword => new string[0]).ToArray();
        }

        public static TELVOTROKitFileColumnInfo getInstance()
        {
            if (instance == null)
            {
                instance = new TELVOTROKitFileColumnInfo();
            }
            return instance;
        }
    }
}
