/*
 * Turns a loss-type name into a LossType from CommonFragmentLossTypesFactory and caches the result
 * per input string in a process-wide concurrent dictionary. Names of CommonLossTypes members map
 * to the common instances, and other names create a new loss type. Empty or NA input resolves to
 * the no-loss type.
 */
using System;
using System.Collections.Concurrent;
using EnvironmentVariables;
using FragLib.TransferObjects;
using MessageLoggerNS;

namespace ProteomicsTools.Molecule
{
    public class LossTypeFactory
    {
        /// <summary>
        /// Keyed by the normalized input string, so repeat calls with an equal string skip parsing.
        /// </summary>
        private static ConcurrentDictionary<string, LossType> PARSEDLOSSTYPES = new ConcurrentDictionary<string, LossType>();

        public static LossType getLossType(string loss)
        {
            LossType lossType = CommonFragmentLossTypesFactory.getInstance().getNoLossLossType();
            // Null and empty become noloss so the key is never null, which ConcurrentDictionary
            // would reject.
            loss = string.IsNullOrEmpty(loss) ? "noloss" : loss;
            try
            {
                //cache the loss types 
                if (!PARSEDLOSSTYPES.TryGetValue(loss, out lossType))
                {
                    if (!EnvironmentVariables.Util.IsNA(loss) && !string.IsNullOrEmpty(loss))
                    {
                        CommonLossTypes c;
                        // Enum.TryParse is case-sensitive here and also accepts numeric strings.
                        if (Enum.TryParse(loss, out c))
                            lossType = CommonFragmentLossTypesFactory.getInstance().getCommonLossType(c);
                        else lossType = CommonFragmentLossTypesFactory.getInstance().getNewLossType(loss);
                    }
                    if (lossType == null) lossType = CommonFragmentLossTypesFactory.getInstance().getNoLossLossType();
                    // Two threads may parse the same new name at once; with the indexer, the later
                    // write overwrites the earlier one.
                    PARSEDLOSSTYPES[loss] = lossType; //cache
                }
            }
            catch (Exception e)
            {
                // On an exception no-loss is returned and nothing is cached, so the same input
                // retries the parse on its next call.
                MessageLogger.getInstance().logLine("Error parsing Loss Type: " + e.Message, ErrorLevel.ERROR, MessageType.INTERNAL, e);
            }
            return lossType ?? CommonFragmentLossTypesFactory.getInstance().getNoLossLossType();
        }
    }
}
