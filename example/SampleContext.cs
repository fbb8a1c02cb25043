/*
 * Opens an EF6 ObjectContext over a SQLite file through the SqliteProvider configuration. The
 * static constructor installs that configuration before the first instance exists. The connection
 * string names the Model.csdl, Model.ssdl and Model.msl files in the program's base directory and
 * the container "SampleEntities". CreateTables runs Schema.sql from the same directory over a
 * plain SQLite connection, without EF.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.IO;
using Microsoft.Data.Sqlite;
using SqliteProvider;

namespace Sample
{
    /// <summary>
    /// An ObjectContext over a SQLite file, with the model files beside the program.
    /// </summary>
    public class SampleContext : ObjectContext
    {
        static SampleContext()
        {
            DbConfiguration.SetConfiguration(new SqliteConfiguration());
        }

        public SampleContext(string databasePath)
            : base(ConnectionString(databasePath), "SampleEntities")
        {
        }

        private static string ConnectionString(string databasePath)
        {
            string model = Path.Combine(AppContext.BaseDirectory, "Model.");
            return "metadata=" + model + "csdl|" + model + "ssdl|" + model + "msl;provider=" + SqliteConfiguration.ProviderName +
                ";provider connection string='Data Source=" + databasePath + "'";
        }

        /// <summary>
        /// Creates the tables that are missing.
        /// </summary>
        public static void CreateTables(string databasePath)
        {
            using (var connection = new SqliteConnection("Data Source=" + databasePath))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema.sql"));
                // Microsoft.Data.Sqlite runs each statement of a multi-statement text in turn, so
                // the whole file runs in one call.
                command.ExecuteNonQuery();
            }
        }
    }
}
