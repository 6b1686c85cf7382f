/*
 * Converts a raw text value into a typed object, choosing the conversion by the column key the
 * value belongs to. GenericParseMightyEnum trims the value and then picks a branch by key. Keys in
 * DOUBLE_KEYS become double. A few keys get integer, byte, boolean, enum, loss-type or ion-type
 * parsing, and one becomes a float array. Every other key returns the trimmed string. A failure
 * returns null and puts a message in the out parameter, except for keys that tolerate failure
 * silently, so callers must cast the result according to the key.
 */
using EnvironmentVariables;
using FragLib.TransferObjects;
using ProteomicsTools.Molecule;
using System;

namespace ProteomicsTools.Data
{
	public class TransitionMeasurement
	{
		/// <summary>
		/// Keys whose values are parsed as double. This set is checked before the per-key switch,
		/// so a key listed here never reaches that switch.
		/// </summary>
		private static readonly System.Collections.Generic.HashSet<EnumMTFKeys> DOUBLE_KEYS = new System.Collections.Generic.HashSet<EnumMTFKeys> { EnumMTFKeys.tg_Q1, EnumMTFKeys.t_Q3, EnumMTFKeys.eg_iRT, EnumMTFKeys.eg_predictedRT, EnumMTFKeys.t_relativeFragmentIonIntensity, EnumMTFKeys.tg_referenceRunResponse, EnumMTFKeys.eg_evidenceCount, EnumMTFKeys.tg_driftTime, EnumMTFKeys.eg_responseFactor, EnumMTFKeys.eg_proteinScalingFactor,
	EnumMTFKeys.t_collisionEnergy, EnumMTFKeys.eg_schedulingWindowEndRT, EnumMTFKeys.eg_schedulingWindowStartRT, EnumMTFKeys.tg_referenceRunSignalToNoise, EnumMTFKeys.tg_DecoyOriginalQ1, EnumMTFKeys.eg_predictedRT, EnumMTFKeys.eg_SSRCalcIRT, EnumMTFKeys.tg_referenceRunTotalArea };

		/// <summary>
		/// Column keys numbered consecutively from 0 through the last kit column. The aliases at
		/// the end reuse those values rather than adding new ones.
		/// </summary>
		public enum EnumMTFKeys
		{
			s_name = 0, s_test, s_releaseName, s_majorReleaseVersion, s_minorReleaseVersion, s_revision, s_build, s_userVersion, s_architecture, s_sec_name,
			s_sec_releaseName, s_sec_majorReleaseVersion, s_sec_minorReleaseVersion, s_sec_revision, s_sec_build, s_sec_userVersion, s_sec_architecture, r_fileName, r_proteinCount, r_proteases,
			eg_organism, eg_tissue, eg_geneId, eg_uniprotId, eg_fastaHeader, eg_proteinId, eg_idPickerId, eg_allOccuringProteins, eg_proteinLabel, eg_proteinDescription,
			eg_assayCollectionType, eg_assayCollectionLabel, eg_assayCollectionVersion, eg_assayCollectionSource, eg_mysqlId, eg_workflow, eg_iRT, eg_deltaIrtStdev, eg_evidenceCount, eg_SSRCalcIRT,
			eg_SSRCalcRT, eg_massDifference, eg_qValue, eg_LOD, eg_LOQ, eg_LODProtein, eg_LOQProtein, eg_responseFactor, eg_absoluteAmountUnit, eg_proteinScalingFactor,
			eg_proteinAbsoluteAmountUnit, eg_proteinAbundanceRank, eg_proteinRelativeIntensity, eg_iRTWindow, eg_histogramGroup, eg_userGroup, t_relativeFragmentIonIntensity, t_fragmentIonRank, t_evidenceCount, tg_referenceRunTotalArea,
			tg_referenceRunSignalToNoise, tg_referenceRunResponse, tg_referenceRunNormalizedResponse, eg_isDecoy, eg_isContaminant, eg_measurementDecoyType, eg_decoyAlgorithm, eg_moleculeType, eg_primaryIsotopeCanonicalMoleculeId, eg_primaryMoleculeId,
			eg_IntPIMID, tg_IntMID, eg_cmidIdString, eg_isProteotypic, tg_canonicalMoleculeId, tg_moleculeId, tg_aminoAcidSequenceWithASCIIMod, tg_userModifiedSequence, eg_aminoAcidSequence, eg_nominalAminoAcidSequence,
			eg_proteinAminoAcidSequence, tg_syntheticIsotopeGroupId, tg_syntheticIsotopeGroupLabel, tg_naturalIsotopeGroupId, tg_naturalIsotopeGroupLabel, tg_isNaturalIsotopeDistribution, eg_elutionGroupId, eg_elutionGroupLabel, tg_transitionGroupId, tg_transitionGroupLabel,
			tg_precursorLossType, tg_precursorCharge, t_primaryIsotopeCanonicalFragmentMoleculeId, t_canonicalFragmentMoleculeId, t_fragmentMoleculeId, t_fragmentIonCharge, t_fragmentIonSeries, t_fragmentIonNumber, t_fragmentIonLossType, t_manuallyExcludedFromQuantification,
			t_excludeFromQuantification, t_excludeFromAssay, t_mysqlId, t_transitionId, t_transitionLabel, t_transitionAnnotation, t_isMetaMatched, tg_Q1, tg_DecoyOriginalQ1, tg_decoyOriginalSequence,
			tg_driftTime, t_Q3, t_collisionEnergy, t_declusteringPotential, t_dwellTime, t_cycleTime, eg_polarity, eg_predictedRT, eg_isScheduled, eg_schedulingWindow,
			eg_schedulingWindowStartRT, eg_schedulingWindowEndRT, eg_isiSRM, eg_iSRMTrigger, eg_iSRMType, eg_manualValidation, eg_comment, tg_comment, t_comment, eg_ProfilePeakStartRTs, eg_ProfilePeakEndRTs, eg_SourceSpecificiRT,
			// the kit files' columns
			PeptideModAllString, IntLabeledPeptide, LabeledPeptide, ProductCharge, FragmentType, FragmentLossType, TELVOTROProteinInferenceGroup, UniprotProteinId, ProteinIds, FastaSpecies,
			TELVOTROInferenceId, IntModifiedPeptide, IsProteotypic, EntryName, RawRunName, ProteinGroupQvalue, RetentionTimeNormalized, PrecursorEvidenceCount, PG_ProteinId, PG_ProteinName,
			PG_GeneName, ProteinDescription, ProteinGroupDescription, DecoyAlgorithm, PG_Index, PG_StrippedSequence, PG_Method, PG_Species, Precursor_Mz,
			PrecursorMonoisotopicPeakIntensity, PrecursorNormalizedMonoisotopicPeakIntensity, PrecursorIndex, PrecursorLabel, Precursor_Z, IntPepIndex, IntModifiedPepIdex, PepId, ModifiedPepId, Magda_FragmentMz,
			Magda_FragmentId, Magda_Height, FragmentSeriesNumber, Filter, Magda_User, Magda_Comment, TRANSITION_MODIFIED_SEQUENCE, PEPTIDE_FORMULA, PEPTIDE_MODIFIED, PEPTIDE_MODIFIED_SAVE,
			PEPTIDE_CE, PEPTIDE_COLLISION_ENERGY, PEPTIDE_COLLISION_ENERGY_SAVE, PEPTIDE_CE_SAVE, PRODUCT_DETECTINGWINDOW, PARENT_DRIFTTIME, FORWARD_ONLY, COMPETITOR_COUNT, TRANS_NAME, PROTEIN_NAME,
			// the same kit columns under the names of the kit manager and of the library import panel
			StrippedPeptide = PG_StrippedSequence, PEPTIDE_SEQUENCE = PG_StrippedSequence, PrecursorCharge = Precursor_Z, PEPTIDE_CHARGE = Precursor_Z, PrecursorMz = Precursor_Mz, PARENT_MZ = Precursor_Mz,
			/// <summary>
			/// Each alias has the value of the member it names. Parsing a header such as PRODUCT_MZ
			/// therefore yields the same key as Magda_FragmentMz, and both get the same handling in
			/// GenericParseMightyEnum.
			/// </summary>
			ProductMz = Magda_FragmentMz, PRODUCT_MZ = Magda_FragmentMz, PRODUCT_CHARGE = ProductCharge, FragmentNumber = FragmentSeriesNumber, PRODUCT_NUMBER = FragmentSeriesNumber, ION_SERIES = FragmentType,
			GeneNames = PG_GeneName, Protein_Description = ProteinDescription, Workflow = PG_Method, iRT = RetentionTimeNormalized, PARENT_RETENTION_TIME = RetentionTimeNormalized,
			ModifiedPeptide = ModifiedPepId, PEPTIDE_MODIFIED_SEQUENCE = ModifiedPepId, PROTEIN_ACCESSION = PG_ProteinId, ORIGINAL_LIBRARY_ID = RawRunName
		}

		/// <summary>
		/// GenericParseMightyEnum matches workflow text against member names such as LABEL_FREE,
		/// not against display texts such as "label free".
		/// </summary>
		public enum WorkFlow
		{
			[EnumPropertyDisplayName("label free")] LABEL_FREE, [EnumPropertyDisplayName("label")] LABEL, [EnumPropertyDisplayName("inverted label")] INVERTED_LABEL,
			[EnumPropertyDisplayName("spike in")] SPIKE_IN, [EnumPropertyDisplayName("inverted spike in")] INVERTED_SPIKE_IN, [EnumPropertyDisplayName("label spike in")] LABEL_SPIKE_IN, [EnumPropertyDisplayName("inverted label spike in")] INVERTED_LABEL_SPIKE_IN, [EnumPropertyDisplayName("triple label")] TRIPLE_LABEL,
			[EnumPropertyDisplayName("reference only")] REFERENCE_ONLY, [EnumPropertyDisplayName("inverted reference only")] INVERTED_REFERENCE_ONLY
		}

		/// <summary>
		/// Null or empty input returns null with no error. A whitespace-only value passes the
		/// emptiness check and becomes empty after Trim, so for a plain-string key it comes back as
		/// an empty string rather than null.
		/// </summary>
		public static object GenericParseMightyEnum(EnumMTFKeys key, string value, out string parsingError)
		{
			parsingError = null;
			object ret = null;

			if (!string.IsNullOrEmpty(value))
			{
				value = value.Trim();

				if (DOUBLE_KEYS.Contains(key))
				{
					if (EnvironmentVariables.Util.TrySafeParse(value, false, out double v1))
					{
						ret = v1;
					}
					else
					{
						// For these two keys an unparsable number is tolerated: for example, "n/a"
						// for eg_evidenceCount leaves both ret and parsingError null.
						switch (key)
						{
							case EnumMTFKeys.eg_evidenceCount:
							case EnumMTFKeys.tg_referenceRunResponse:
								break;
							default:
								parsingError = "Value '" + value + "' is not a floating point number!";
								break;
						}
					}
				}
				else
				{
					switch (key)
					{
						// Each pipe-separated token becomes one float. For example, "12.5|x|30"
						// gives [12.5, NaN, 30], and this branch never sets parsingError.
						case EnumMTFKeys.eg_SourceSpecificiRT:
							string[] tokens = value.Split('|');
							float[] times = new float[tokens.Length];
							for (int i = 0; i < tokens.Length; i++)
							{
								// Goes through TrySafeParse like the double path above, so dot and
								// comma decimals parse the same on every machine.
								if (!EnvironmentVariables.Util.TrySafeParse(tokens[i], false, out double v))
									v = double.NaN;
								times[i] = (float)v;
							}
							ret = times;
							break;
						// "7" gives 7 boxed as int, while "7.0" sets the error and returns null.
						case EnumMTFKeys.t_fragmentIonNumber:
							if (int.TryParse(value, out int value2))
							{
								ret = value2;
							}
							else
							{
								parsingError = "Value '" + value + "' is not a valid integer number!";
							}
							break;
						// Only values in the byte range pass: "2" gives 2, and "-1" or "256" sets
						// the error.
						case EnumMTFKeys.tg_precursorCharge:
						case EnumMTFKeys.t_fragmentIonCharge:
							if (byte.TryParse(value, out byte value3))
							{
								ret = value3;
							}
							else
							{
								parsingError = "Value '" + value + "' is not a valid. Must be an integer >= 0 and < 256 number!";
							}
							break;
						// This branch never sets parsingError. "True" gives EXCLUDE and "false"
						// gives INCLUDE; anything else, such as "1", gives UNKOWN.
						case EnumMTFKeys.t_manuallyExcludedFromQuantification:
							bool excluded = false;
							ManualFragmentExclusionStatus exclusionStatus = ManualFragmentExclusionStatus.UNKOWN;
							if (bool.TryParse(value, out excluded))
							{
								exclusionStatus = excluded ? ManualFragmentExclusionStatus.EXCLUDE : ManualFragmentExclusionStatus.INCLUDE;
							}
							ret = exclusionStatus;
							break;
						// Accepts boolean text in any letter case plus "1" and "0"; anything else,
						// such as "yes", sets the error.
						case EnumMTFKeys.eg_isDecoy:
						case EnumMTFKeys.t_excludeFromAssay:
							if (bool.TryParse(value, out bool value4))
							{
								ret = value4;
							}
							else if (value.Equals("1"))
							{
								ret = true;
							}
							else if (value.Equals("0"))
							{
								ret = false;
							}
							else
							{
								parsingError = "value '" + value + "' is not a valid boolean and could not be parsed as such";
							}
							break;
						// A failed parse leaves ret null with no error. Enum.TryParse is
						// case-sensitive here, matches alias names such as IRT, and also accepts
						// numeric strings, so "2" gives Panel.
						case EnumMTFKeys.eg_assayCollectionType:
							AssayTypes result;
							if (Enum.TryParse(value, out result))
							{
								ret = result;
							}
							break;
						// A failed parse returns null silently; display texts such as "label free"
						// do not match.
						case EnumMTFKeys.eg_workflow:
							WorkFlow res;
							if (Enum.TryParse(value, out res))
								ret = res;
							break;
						// If the factory throws, the exception is turned into a message and the
						// exception itself is dropped.
						case EnumMTFKeys.t_fragmentIonLossType:
							value = value.Trim();
							if (!string.IsNullOrEmpty(value))
							{
								try
								{
									ret = LossTypeFactory.getLossType(value);
								}
								catch
								{
									parsingError = "Value '" + value + "' is not a valid fragment loss-type";
								}
							}
							break;
						// The message comes from checkFragmentIonType, and ret is set only when a
						// type other than UNKNOWN was parsed.
						case EnumMTFKeys.t_fragmentIonSeries:
							IonTypes ionType = IonTypes.UNKNOWN;
							parsingError = checkFragmentIonType(value, out ionType);
							if (ionType != IonTypes.UNKNOWN)
							{
								ret = ionType;
							}
							break;
						// Every key not handled above, including all kit columns, returns the
						// trimmed text unchanged.
						default:
							ret = value;
							break;
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// The text is lower-cased before a case-sensitive Enum.TryParse, so only members with
		/// lower-case names or numeric strings can match. On failure ionType is reset to UNKNOWN
		/// and a message is returned; on success the method returns null.
		/// </summary>
		private static string checkFragmentIonType(string frg_type, out IonTypes ionType)
		{
			if (!Enum.TryParse(frg_type.ToLower(), out ionType))
			{
				ionType = IonTypes.UNKNOWN;
				return "Invalid fragment ion type '" + frg_type + "'";
			}
			return null;
		}
	}
}
