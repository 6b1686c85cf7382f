/*
 * Event arguments that carry a list of transition rows, each mapping column keys to values,
 * together with a string-to-string metadata map; both are stored as passed, not copied.
 */
using static ProteomicsTools.Data.TransitionMeasurement;
using System.Collections.Generic;

namespace KitFilePackageManagement {
    public class FinalizePanelDataArgs : System.EventArgs {
        public readonly List<Dictionary<EnumMTFKeys, object>> Transitions;
        public readonly Dictionary<string, string> Meta;

        public FinalizePanelDataArgs(List<Dictionary<EnumMTFKeys, object>> transitions, Dictionary<string, string> meta) {
            Meta = meta;
            Transitions = transitions;
        }
    }
}
