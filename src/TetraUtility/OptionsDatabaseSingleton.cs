/*
 * Holds one process-wide IOptionsDatabase, set by the static field initializer to an
 * OptionsDatabaseImp for _user_options.dat in FileSystem.BinDir. No file is read until the first
 * Load, GetValue or SetValue call.
 */
using System.IO;

namespace Pritatro.Common.Communication.TetraUtility
{
    public static class OptionsDatabaseSingleton
    {
        private static IOptionsDatabase _database = InitialDatabase();

        private static IOptionsDatabase InitialDatabase()
        {
            OptionsDatabaseImp database = new OptionsDatabaseImp();

            database.DatabasePath = Path.Combine(FileSystem.BinDir, "_user_options.dat");
            return database;
        }

        public static IOptionsDatabase Instance
        {
            get
            {
                return _database;
            }
        }
    }
}
