/*
 * Demonstrates a settings profile round trip. ExampleProfile declares one property of each kind,
 * each with its default. Run changes every value, saves the profile to a .prop file and prints
 * that file. It then loads the file into a new profile and prints each property returned for the
 * PRO version, with its value string.
 */
using System;
using System.IO;
using EnvironmentVariables;
using PropertiesManagerNS;
using ProteomicsTools.ToleranceStrategies;

namespace Examples
{
    /// <summary>
    /// Builds a small settings profile, writes its properties one line each to a .prop file (the
    /// first argument, else a file in the temp directory), loads the file back and prints the
    /// properties visible in the PRO version.
    /// </summary>
    public static class PropertiesManagerNS
    {
        /// <summary>
        /// getSchemaStorageDir is the one member that the profile overrides; it returns the
        /// temporary folder.
        /// </summary>
        private class ExampleProfile : AbstractPropertiesProfile
        {
            internal IntProperty threads = new IntProperty(4, "Threads", "Worker threads", SoftwareVersionType.ALL, 1, 64);
            internal DoubleProperty qValue = new DoubleProperty(0.01, "Q-value cutoff", "Identifications above\nthis q-value are dropped", SoftwareVersionType.Community, 0.0, 1.0);
            internal EnumProperty priority = new EnumProperty(PriorityTypes.NORMAL_PRIORITY_CLASS, "Priority", "Process priority");
            internal BoolProperty exportTables = new BoolProperty(false, "Export tables", null, SoftwareVersionType.ALL, new StaticTolerance());
            internal ChoiceProperty tolerance = new ChoiceProperty(new DynamicTolerance(), "Main Search", "Mass tolerance", new object[] { new RelativeTolerance(), new StaticTolerance() });

            public override string getSchemaStorageDir()
            {
                return Path.GetTempPath();
            }
        }

        public static void Run(string[] args)
        {
            string path = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "ExampleProfile.prop");
            ExampleProfile profile = new ExampleProfile();
            // Every property is set away from its default, so the written file and the read-back
            // values show changes rather than defaults.
            profile.threads.set(8);
            profile.qValue.set(0.05);
            profile.priority.set(PriorityTypes.IDLE_PRIORITY_CLASS);
            profile.exportTables.set(true);
            // The choice is picked by its position in getChoices, not by its type.
            profile.tolerance.set(profile.tolerance.getChoices()[1]);
            profile.save(path);
            Console.WriteLine("Written to " + path + ":");
            Console.WriteLine(File.ReadAllText(path));

            Console.WriteLine("Read back:");
            // The profile printed here is a new one loaded from the file, not the object that was
            // saved above.
            foreach (IProperty property in AbstractPropertiesProfile.load(path).getPropertiesCollection(SoftwareVersionType.PRO))
            {
                // getValueString is looked up by reflection on each property's runtime type. For a
                // type without a single public parameterless getValueString, GetMethod returns
                // null (or throws when it finds more than one), and the line fails.
                Console.WriteLine(property.getName() + " = " + property.GetType().GetMethod("getValueString").Invoke(property, null));
            }
        }
    }
}
