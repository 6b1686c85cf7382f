/*
 * Tests the settings-property library. The tests cover the change events and veto of a property,
 * its visibility by version tier, metadata updates, the text parse of each property type, and
 * round trips through saved profile files and ProfileSerializer. Private profile subclasses
 * declare one field of each property type, or fields that are grouped or nested. Saving and
 * loading them exercises the reflection walk that turns fields into a PropertiesCollection.
 * Helpers reach a setting as the settings UI would, by display name, and call each type's
 * non-public static parse by reflection. File tests work in a fresh temp folder deleted in
 * finally, and culture changes are restored.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BGSMSEnums;
using EnvironmentVariables;
using MassRecalibrationLibrary;
using PropertiesManagerNS;
using PropertiesManagerNS.Serialization;
using ProteomicsTools.ToleranceStrategies;
using Xunit;

namespace Tests
{
    public class PropertiesTests
    {
        /// <summary>
        /// Holds one field of each property type, and the round-trip test moves every one away from
        /// its default, so a load that fell back on defaults fails an assert. The static dir is
        /// shared by all instances and is what getSchemaStorageDir returns, so the default-schema
        /// test sets it before using the manager.
        /// </summary>
        private class AllTypesProfile : AbstractPropertiesProfile
        {
            internal static string dir;
            internal IntProperty i = new IntProperty(4, "Threads", "Worker threads", SoftwareVersionType.ALL, 1, 64);
            /// <summary>
            /// The description holds a line break, so the round trip checks that it survives a file
            /// written as one line per field.
            /// </summary>
            internal DoubleProperty d = new DoubleProperty(0.01, "Cutoff", "Two\nlines", SoftwareVersionType.Community, 0.0, 1.0);
            internal StringProperty s = new StringProperty("a", "Name");
            internal StringAutoFillProperty auto = new StringAutoFillProperty("b", "Auto");
            internal DirectoryProperty dirP = new DirectoryProperty("C:\\data\\new", "Folder");
            internal FileProperty file = new FileProperty("x.txt", "File", "*.txt");
            /// <summary>
            /// Carries a StaticTolerance as its true-object; the round-trip test edits a setting
            /// inside it through GetTrueObject and expects that edit back after loading.
            /// </summary>
            internal BoolProperty b = new BoolProperty(false, "Export", null, SoftwareVersionType.ALL, new StaticTolerance());
            internal EnumProperty e = new EnumProperty(PriorityTypes.NORMAL_PRIORITY_CLASS, "Priority");
            internal ObjectProperty o = new ObjectProperty(new RelativeTolerance(), "Tolerance");
            /// <summary>
            /// The round-trip test selects index 2 of getChoices, expects the value string "Static"
            /// after loading, and expects the loaded value to be that very entry of the loaded
            /// choice list.
            /// </summary>
            internal ChoiceProperty c = new ChoiceProperty(new DynamicTolerance(), "Search", null, new object[] { new RelativeTolerance(), new StaticTolerance() });

            public override string getSchemaStorageDir()
            {
                return dir;
            }
        }

        private static string tempDir()
        {
            // The GUID in "N" form keeps parallel or repeated runs apart, and the trailing
            // separator lets callers append a file name by plain concatenation.
            string dir = Path.Combine(Path.GetTempPath(), "PropertiesTests" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// The properties of an object as the settings UI gets them, by name.
        /// </summary>
        private static IProperty property(object owner, string name)
        {
            // parse walks the owner's fields into the collection, and First then matches the
            // display name exactly, leading spaces included as in " MS1 Tolerance (Th)". A name
            // that is absent makes First throw InvalidOperationException.
            PropertiesCollection collection = new PropertiesCollection(SoftwareVersionType.ALL, "", "", true);
            PropertiesCollection.parse(owner, collection);
            return collection.First(p => p.getName() == name);
        }

        private static T parse<T>(string line)
        {
            // DeclaredOnly finds only a parse declared on T itself, and an inherited one is not
            // found. Exceptions thrown inside parse come back wrapped in
            // TargetInvocationException, which the broken-line test expects for EnumProperty.
            MethodInfo parse = typeof(T).GetMethod("parse", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly);
            return (T)parse.Invoke(null, new object[] { line });
        }

        /// <summary>
        /// Traced: set(5) from 1 logs "changing 1-&gt;5" and "changed 5 False". The second set(5)
        /// logs only "changing 5-&gt;5", so an equal value still raises ValueChanging but not
        /// ValueChanged, and set still returns true.
        /// </summary>
        [Fact]
        public void SetRaisesChangingThenChangedAndAnEqualValueNothing()
        {
            IntProperty p = new IntProperty(1, "n");
            List<string> events = new List<string>();
            p.ValueChanging += (s, e) => events.Add("changing " + e.oldValue + "->" + e.newValue);
            p.ValueChanged += (s, e) => events.Add("changed " + e.value + " " + e.Cancelled);

            Assert.True(p.set(5));
            Assert.True(p.set(5));

            Assert.Equal(5, p.get());
            Assert.Equal(new[] { "changing 1->5", "changed 5 False", "changing 5->5" }, events);
        }

        /// <summary>
        /// A handler that sets Cancel makes set return false and leave 1.5 in place, yet
        /// ValueChanged is still raised, with Cancelled true.
        /// </summary>
        [Fact]
        public void AVetoKeepsTheValueAndReportsCancelled()
        {
            DoubleProperty p = new DoubleProperty(1.5, "d");
            bool cancelled = false;
            p.ValueChanging += (s, e) => e.Cancel = true;
            p.ValueChanged += (s, e) => cancelled = e.Cancelled;

            Assert.False(p.set(2.5));
            Assert.Equal(1.5, p.get());
            Assert.True(cancelled);
        }

        [Fact]
        public void VisibilityFollowsTheVersionTierEnabledAndSubSettings()
        {
            // A Community-tier property is hidden when asked for ALL and shown for Community and
            // PRO. Setting Enabled to false hides it even for PRO.
            DoubleProperty p = new DoubleProperty(1, "d", null, SoftwareVersionType.Community);
            Assert.False(p.isVisible(SoftwareVersionType.ALL));
            Assert.True(p.isVisible(SoftwareVersionType.Community));
            Assert.True(p.isVisible(SoftwareVersionType.PRO));
            p.Enabled = false;
            Assert.False(p.isVisible(SoftwareVersionType.PRO));

            // A PRO object property stays visible in Community through its Community sub-settings.
            ObjectProperty o = new ObjectProperty(new StaticTolerance(), "o", null, SoftwareVersionType.PRO);
            Assert.True(o.isVisible(SoftwareVersionType.Community));
            // A plain object has no property fields, so there are no sub-settings to keep the PRO
            // property visible in Community.
            Assert.False(new ObjectProperty(new object(), "o", null, SoftwareVersionType.PRO).isVisible(SoftwareVersionType.Community));
        }

        [Fact]
        public void UpdateKeepsTheValueAndTakesTheMetadata()
        {
            // update leaves the stored 7 and takes the other property's name, description, maximum
            // and tier. The PRO tier is what hides it from Community afterwards.
            IntProperty p = new IntProperty(7, "old", "old text", SoftwareVersionType.ALL, 0, 10);
            p.update(new IntProperty(1, "new", "new text", SoftwareVersionType.PRO, 5, 50));

            Assert.Equal(7, p.get());
            Assert.Equal("new", p.getName());
            Assert.Equal("new text", p.getDescription());
            Assert.Equal(50, p.max);
            Assert.False(p.isVisible(SoftwareVersionType.Community));
        }

        [Fact]
        public void EveryPropertyTypeRoundTripsThroughAProfileFileInAnyCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            string dir = tempDir();
            try
            {
                AllTypesProfile profile = new AllTypesProfile();
                profile.i.set(8);
                profile.d.set(0.25);
                profile.s.set("with {braces}");
                profile.auto.set("c");
                profile.dirP.set("D:\\runs\\new");
                profile.file.set("y.csv");
                profile.b.set(true);
                ((DoubleProperty)property(profile.b.GetTrueObject(), " MS1 Tolerance (Th)")).set(3);
                profile.e.set(PriorityTypes.IDLE_PRIORITY_CLASS);
                ((DoubleProperty)property(profile.o.get(), "MS2 Tolerance (ppm)")).set(12);
                profile.c.set(profile.c.getChoices()[2]);

                // Saving under de-DE and loading under the invariant culture catches any number
                // text that follows the current culture, since 0.25 must come back as 0.25.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                profile.save(dir + "all.prop");
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                // load creates the profile type named in the file itself, as the broken-file test
                // shows with its first line, so the cast to AllTypesProfile holds.
                AllTypesProfile loaded = (AllTypesProfile)AbstractPropertiesProfile.load(dir + "all.prop");

                Assert.Equal(8, loaded.i.get());
                Assert.Equal(0.25, loaded.d.get());
                Assert.Equal("Two\nlines", loaded.d.getDescription());
                Assert.Equal("with {braces}", loaded.s.get());
                Assert.Equal("c", loaded.auto.get());
                Assert.Equal("D:\\runs\\new", loaded.dirP.get());
                Assert.Equal("y.csv", loaded.file.get());
                Assert.True(loaded.b.get());
                Assert.Equal(3.0, ((DoubleProperty)property(loaded.b.GetTrueObject(), " MS1 Tolerance (Th)")).get());
                Assert.Equal(PriorityTypes.IDLE_PRIORITY_CLASS, loaded.e.get());
                Assert.Equal(12.0, ((DoubleProperty)property(loaded.o.get(), "MS2 Tolerance (ppm)")).get());
                Assert.Equal("Static", loaded.c.getValueString());
                Assert.Same(loaded.c.get(), loaded.c.getChoices()[2]);
                // Back in de-DE, the culture of the first save, so saving the loaded profile again
                // must give the same text as the first file.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(File.ReadAllText(dir + "all.prop"), saveText(loaded, dir));
            }
            finally
            {
                // Restored before the folder is deleted, so a failed assert does not leave de-DE
                // for the tests that run after this one.
                Thread.CurrentThread.CurrentCulture = culture;
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Writes to a second name in the same folder so the first file stays for the comparison.
        /// </summary>
        private static string saveText(AbstractPropertiesProfile profile, string dir)
        {
            profile.save(dir + "again.prop");
            return File.ReadAllText(dir + "again.prop");
        }

        /// <summary>
        /// Mixes a plain field, a field grouped by CollectionProperty, and a SubSchemaProperty
        /// object. The test expects the object's own settings to be listed directly among the
        /// parent's top-level properties.
        /// </summary>
        private class GroupedProfile : AbstractPropertiesProfile
        {
            internal IntProperty plain = new IntProperty(1, "Plain");
            [CollectionProperty("Advanced", "adv", false)]
            internal IntProperty grouped = new IntProperty(2, "Grouped");
            [SubSchemaProperty]
            internal StaticTolerance sub = new StaticTolerance();

            public override string getSchemaStorageDir()
            {
                return Path.GetTempPath();
            }
        }

        [Fact]
        public void AttributesGroupAndNestFieldsAndTheyRoundTrip()
        {
            GroupedProfile profile = new GroupedProfile();
            PropertiesCollection collection = profile.getPropertiesCollection(SoftwareVersionType.PRO);
            // The grouped field is absent here, and the two tolerance settings of sub follow Plain
            // with their leading spaces.
            Assert.Equal(new[] { "Plain", " MS1 Tolerance (Th)", " MS2 Tolerance (Th)" }, collection.Select(p => p.getName()));
            PropertiesCollection advanced = collection.getSubCollections().Single();
            Assert.Equal("Advanced", advanced.getName());
            Assert.Equal("adv", advanced.getGroupingKey());
            Assert.False(advanced.ShowSubCollections);
            // Same shows that the group holds the field's own property object, not a copy.
            Assert.Same(profile.grouped, advanced.Single());

            string dir = tempDir();
            try
            {
                profile.grouped.set(20);
                ((DoubleProperty)property(profile.sub, " MS2 Tolerance (Th)")).set(0.5);
                profile.save(dir + "grouped.prop");
                GroupedProfile loaded = (GroupedProfile)AbstractPropertiesProfile.load(dir + "grouped.prop");
                Assert.Equal(20, loaded.grouped.get());
                Assert.Equal(0.5, ((DoubleProperty)property(loaded.sub, " MS2 Tolerance (Th)")).get());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ABrokenLineGivesNullAndTheDeclaredPropertyStays()
        {
            // "many" cannot be read as an int, so parse returns null, and text that is not an
            // object property also gives null. An enum type that cannot be found throws instead,
            // wrapped by the reflective call.
            Assert.Null(parse<IntProperty>("many|Threads||ALL||"));
            Assert.Null(parse<ObjectProperty>("no object here"));
            Assert.Throws<TargetInvocationException>(() => parse<EnumProperty>("No.Such.Type|X|Priority||ALL"));

            string dir = tempDir();
            try
            {
                // The first line names the profile type; each further line holds one
                // pipe-separated field, keyed first by its field name.
                File.WriteAllLines(dir + "broken.prop", new[] { typeof(AllTypesProfile).AssemblyQualifiedName, "i|many|Threads||ALL|1|64", "d|0.5|Cutoff||ALL||", "unknown|1|x||ALL" });
                AllTypesProfile loaded = (AllTypesProfile)AbstractPropertiesProfile.load(dir + "broken.prop");
                // The unreadable "many" line is dropped, so i keeps its declared 4. The readable d
                // line is applied, and the line for the unknown field does not stop the load.
                Assert.Equal(4, loaded.i.get());
                Assert.Equal(0.5, loaded.d.get());
                Assert.Throws<FileNotFoundException>(() => AbstractPropertiesProfile.load(dir + "missing.prop"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ANullSubObjectComesBackAsNull()
        {
            // A null object serializes to an empty brace pair, which deserializes back to null.
            Assert.Equal("{}", ProfileSerializer.serialize(null, ""));
            Assert.Null(ProfileSerializer.deserialize("{}"));

            ObjectProperty p = new ObjectProperty(null, "Tolerance", "d");
            // The property itself comes back, holding null, rather than being rejected as a broken
            // line like the earlier ObjectProperty case.
            ObjectProperty back = parse<ObjectProperty>(p.ToString());
            Assert.NotNull(back);
            Assert.Null(back.get());
        }

        [Fact]
        public void ParsingRuleKeywordsAndChoicesRoundTrip()
        {
            StringParsingRuleProperty rule = new StringParsingRuleProperty("[Protein Name]$_$[Gene][-]", "Rule", "d", new[] { "[Protein Name]", "[Organism]" });
            // "[Protein Name]$_$[Gene][-]" yields "[Protein Name]" and "[Gene][-]". "$_$" is not
            // taken as a keyword, and the trailing "[-]" stays attached to "[Gene]". With ';' as
            // separator, "x" has no brackets and is left out.
            Assert.Equal(new HashSet<string> { "[Protein Name]", "[Gene][-]" }, rule.getAllUsedKeywords());
            Assert.Equal(new HashSet<string> { "[A]" }, StringParsingRuleProperty.getAllKeywords("[A];x", ';'));

            StringParsingRuleProperty back = parse<StringParsingRuleProperty>(rule.ToString());
            Assert.Equal(rule.ToString(), back.ToString());
            Assert.Equal(rule.getChoices(), back.getChoices());

            // update merges the choice lists: the stored value stays while the new list offers it.
            back.update(new StringParsingRuleProperty("[Organism]", "Rule", "d", new[] { "[Organism]", "[Protein Name]$_$[Gene][-]" }));
            Assert.Equal("[Protein Name]$_$[Gene][-]", back.get());
            Assert.Equal(new[] { "[Organism]", "[Protein Name]$_$[Gene][-]" }, back.getChoices().Select(x => x.Name).OrderBy(x => x));
        }

        [Fact]
        public void ParsingRulesKeepTheirVersion()
        {
            StringParsingRuleProperty rule = new StringParsingRuleProperty("[A]", "Rule", "described", new[] { "[B]" }, SoftwareVersionType.PRO);
            StringNamingPatternProperty pattern = new StringNamingPatternProperty("[A]", "Pattern", "described", new[] { "[B]" }, SoftwareVersionType.PRO);

            // The PRO tier must come back through ToString and parse for both rule kinds, hiding
            // them from Community.
            Assert.False(parse<StringParsingRuleProperty>(rule.ToString()).isVisible(SoftwareVersionType.Community));
            Assert.False(parse<StringNamingPatternProperty>(pattern.ToString()).isVisible(SoftwareVersionType.Community));
        }

        [Fact]
        public void ARuleWithoutChoicesComesBackWithoutChoices()
        {
            StringParsingRuleProperty rule = new StringParsingRuleProperty("[A]", "Rule", null, new string[0]);
            // Assert.Empty would throw on null, so these also show that the list comes back empty
            // rather than null.
            Assert.Empty(parse<StringParsingRuleProperty>(rule.ToString()).getChoices());
            Assert.Empty(parse<StringNamingPatternProperty>(new StringNamingPatternProperty("[A]", "P", null, new string[0]).ToString()).getChoices());
        }

        [Fact]
        public void ChoiceSeparatorsAreWrittenAndKept()
        {
            StringParsingRuleProperty.ChoiceObject choice = new StringParsingRuleProperty.ChoiceObject("[Name]", "[-]");
            // ToString joins name and separator: "[Name]" and "[-]" give "[Name][-]", and the same
            // text must come back after parsing the rule.
            Assert.Equal("[Name][-]", choice.ToString());

            StringParsingRuleProperty rule = new StringParsingRuleProperty("[A]", "Rule", null, new[] { choice });
            Assert.Equal(new[] { "[Name][-]" }, parse<StringParsingRuleProperty>(rule.ToString()).getChoices().Select(c => c.ToString()));
        }

        [Fact]
        public void AnEmptyEnumDescriptionComesBackAsNull()
        {
            EnumProperty p = new EnumProperty(PriorityTypes.HIGH_PRIORITY_CLASS, "Priority");
            // The property was built without a description, and the round trip must give null
            // rather than an empty string, with the enum value intact.
            EnumProperty back = parse<EnumProperty>(p.ToString());
            Assert.Null(back.getDescription());
            Assert.Equal(PriorityTypes.HIGH_PRIORITY_CLASS, back.get());
        }

        [Fact]
        public void DefaultSchemaManagerFallsBackToTheFactoryProfile()
        {
            string dir = tempDir();
            try
            {
                // Must come first: getSchemaStorageDir returns this folder, and Mine.prop is saved
                // there below.
                AllTypesProfile.dir = dir;
                AllTypesProfile factory = new AllTypesProfile();
                Assert.Equal(DefaultSettingsSchemaManager.BGSFACTORY_SCHEMA_NAME, DefaultSettingsSchemaManager.GetDefaultSchemaName(factory));

                DefaultSettingsSchemaManager.BuildInstance(dir + "store");
                // The second call leaves the first store in place, as the later check that
                // "ignored" was never created confirms.
                DefaultSettingsSchemaManager.BuildInstance(dir + "ignored");
                // With no entry yet, the manager hands back the very factory object passed in.
                Assert.Same(factory, DefaultSettingsSchemaManager.GetDefaultSchema(factory));

                AllTypesProfile mine = new AllTypesProfile();
                mine.i.set(16);
                mine.save(dir + "Mine.prop");
                DefaultSettingsSchemaManager.AddOrRefreshEntry(mine, "Mine");
                Assert.Equal("Mine", DefaultSettingsSchemaManager.GetDefaultSchemaName(factory));
                // The default is now loaded from Mine.prop, so it carries i = 16 rather than the
                // factory's 4.
                Assert.Equal(16, ((AllTypesProfile)DefaultSettingsSchemaManager.GetDefaultSchema(factory)).i.get());
                Assert.False(Directory.Exists(dir + "ignored"));

                File.Delete(dir + "Mine.prop");
                // Once the file is gone, the manager falls back to the passed factory object
                // instead of failing.
                Assert.Same(factory, DefaultSettingsSchemaManager.GetDefaultSchema(factory));

                mine.save(dir + "Mine.prop");
                // Registered again without a name, the default again becomes the factory object.
                DefaultSettingsSchemaManager.AddOrRefreshEntry(mine);
                Assert.Same(factory, DefaultSettingsSchemaManager.GetDefaultSchema(factory));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ToleranceSettingsRoundTripThroughProfileSerializer()
        {
            DetectorToleranceSettings settings = new DetectorToleranceSettings();
            ChoiceProperty main = (ChoiceProperty)property(settings, "Main Search");
            ChoiceProperty calibration = (ChoiceProperty)property(settings, "Calibration Search");
            // Main uses a relative tolerance of 7 ppm and calibration a static 3 Th, and the
            // unselected static choice of main gets an MS2 value of 2 Th.
            main.set(main.getChoices().First(c => c is RelativeTolerance));
            ((DoubleProperty)property(main.get(), "MS1 Tolerance (ppm)")).set(7);
            calibration.set(calibration.getChoices().First(c => c is StaticTolerance));
            ((DoubleProperty)property(calibration.get(), " MS1 Tolerance (Th)")).set(3);
            // A choice that is not selected keeps its own settings too.
            ((DoubleProperty)property(main.getChoices().First(c => c is StaticTolerance), " MS2 Tolerance (Th)")).set(2);

            string text = ProfileSerializer.serialize(settings, "");
            Assert.StartsWith("{", text);
            Assert.EndsWith("}", text);
            // Only the outer pair of braces is written, so the nested tolerance objects add none
            // of their own.
            Assert.Equal(2, text.Count(ch => ch == '{' || ch == '}'));
            DetectorToleranceSettings back = (DetectorToleranceSettings)ProfileSerializer.deserialize(text);

            AMassRecalibration cal = AMassRecalibration.getDefaultCalibrationObject(MassAnalyzerType.ThermoOrbitrap, VendorType.ABSciex);
            back.doSetMainTolerance(ref cal, true);
            // 7 ppm at mass 1000 is 1000 × 7e-6 = 0.007, compared to nine decimal places.
            Assert.Equal(0.007, cal.getTolerance(1000), 9);
            cal = AMassRecalibration.getDefaultCalibrationObject(MassAnalyzerType.ThermoOrbitrap, VendorType.ABSciex);
            back.doSetCalibrationTolerance(ref cal, true, false);
            // A static tolerance of 3 Th gives 3.0 at mass 1000, whatever the mass.
            Assert.Equal(3.0, cal.getTolerance(1000), 9);
            ChoiceProperty mainBack = (ChoiceProperty)property(back, "Main Search");
            mainBack.set(mainBack.getChoices().First(c => c is StaticTolerance));
            cal = AMassRecalibration.getDefaultCalibrationObject(MassAnalyzerType.ThermoOrbitrap, VendorType.ABSciex);
            back.doSetMainTolerance(ref cal, false);
            // The expected 2.0 is the MS2 value set earlier on the choice that was not selected,
            // so it had to survive the serializer.
            Assert.Equal(2.0, cal.getTolerance(1000), 9);
        }
    }
}
