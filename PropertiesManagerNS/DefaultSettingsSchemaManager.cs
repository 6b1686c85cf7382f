/*
 * Process-wide singleton over ADefaultSchemaManager that picks the default settings schema for a
 * profile. BuildInstance must be called with a storage path before the static helpers do real
 * work. Until then, GetDefaultSchemaName returns the factory schema name and AddOrRefreshEntry
 * does nothing. GetDefaultSchema resolves that name and loads the matching .prop file from the
 * profile's schema directory. It hands back the passed factory profile when the name is the
 * factory one or when loading throws.
 */
using System;
using CachingFramework;

namespace PropertiesManagerNS
{
    /// <summary>
    /// Manage the schema files: addition updating and per software version default schema
    /// It uses the CachingFramework library. 
    /// </summary>
    public class DefaultSettingsSchemaManager : ADefaultSchemaManager
    {
        private DefaultSettingsSchemaManager(String storagePath) : base(storagePath)
        {
        }

        public static void BuildInstance(string storagePath)
        {
            
                // The first storage path wins; later calls with a different path are ignored.
                if (_instance == null)
                {
                    _instance = new DefaultSettingsSchemaManager(storagePath);
                }
            
        }

        private static DefaultSettingsSchemaManager Instance
        {
            get
            {
                return _instance;
            }
        }

        public static bool IsInitialized
        {
            get {
              return _instance != null;
            }
        }

        public static string GetDefaultSchemaName(AbstractPropertiesProfile profile)
        {
            if (Instance != null)
            {
                return _instance.doGetDefaultSchemaName(profile);
            }
            return BGSFACTORY_SCHEMA_NAME;
        }

        public static AbstractPropertiesProfile GetDefaultSchema(AbstractPropertiesProfile factoryDefault)
        {
            String name = GetDefaultSchemaName(factoryDefault);
            // The factory name short-circuits, so no file lookup is done for it.
            if (name.Equals(BGSFACTORY_SCHEMA_NAME))
                return factoryDefault;
            try
            {
                // Directory and name are concatenated directly, so a directory "C:\schemas\" and
                // name "Custom" give "C:\schemas\Custom.prop".
                return AbstractPropertiesProfile.load(factoryDefault.getSchemaStorageDir() + name + ".prop");
            } catch 
            {

            }
            return factoryDefault;

        }

        public static void AddOrRefreshEntry(AbstractPropertiesProfile profile, string selectedSchema = null)
        {
            if (Instance != null)
            {
                BasicSchemaEntry entry = null;
                if (selectedSchema != null)
                {
                    // The selected name doubles as the file stem; a null selectedSchema passes a
                    // null entry on to doAddOrRefreshEntry.
                    entry = new BasicSchemaEntry(selectedSchema, selectedSchema + ".prop");
                }
                Instance.doAddOrRefreshEntry(profile, entry);
            }
        }
        
        public static readonly string BGSFACTORY_SCHEMA_NAME = "TELVOTRO Factory Settings";
        private static DefaultSettingsSchemaManager _instance = null;
        protected override string getFactoryDefaultSchemaName(IParentEntry parentEntry)
        {
                // Returns the same name whatever parentEntry is.
                return BGSFACTORY_SCHEMA_NAME;
        }

    }
}
