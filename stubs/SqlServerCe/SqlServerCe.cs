// Stand-in for System.Data.SqlServerCe (SQL Server Compact 3.5, Windows only): the .sdf file is a
// SQLite database, and merge replication copies the publisher's SQLite file kept by stubs/SqlServer.
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public enum SecurityType { DBAuthentication, NTAuthentication }

    public enum AddOption { CreateDatabase }

    public class SqlCeConnection : SqliteConnection
    {
        public SqlCeConnection(string chaineConnexion) : base(chaineConnexion) { }

        public new SqlCeCommand CreateCommand() => new SqlCeCommand { Connection = this };
    }

    public class SqlCeCommand : SqliteCommand { }

    public class SqlCeDataAdapter : DbDataAdapter
    {
        public SqlCeDataAdapter(SqlCeCommand commande) { SelectCommand = commande; }
    }

    public class SqlCeReplication : IDisposable
    {
        public string InternetUrl { get; set; }
        public string Publisher { get; set; }
        public string PublisherDatabase { get; set; }
        public SecurityType PublisherSecurityMode { get; set; }
        public string Publication { get; set; }
        public string Subscriber { get; set; }
        public string SubscriberConnectionString { get; set; }
        public int CompressionLevel { get; set; }

        // crée la base de l'abonné (le fichier sdf)
        public void AddSubscription(AddOption option)
        {
            using var connexion = new SqliteConnection(SubscriberConnectionString);
            connexion.Open();
        }

        // rien à libérer : chaque appel ferme sa propre connexion
        public void Dispose() { }

        // fusionne la base du publisher (SQLSERVER_DATA/<PublisherDatabase>.db) dans celle de l'abonné
        public void Synchronize()
        {
            string publi = Path.Combine(Environment.GetEnvironmentVariable("SQLSERVER_DATA") ?? ".", PublisherDatabase + ".db");
            if (!File.Exists(publi))
                throw new FileNotFoundException("Publisher introuvable", publi);

            using var connexion = new SqliteConnection(SubscriberConnectionString + ";Pooling=False");
            connexion.Open();
            SqliteCommand commande = connexion.CreateCommand();
            commande.CommandText = "ATTACH DATABASE @publi AS publi";
            commande.Parameters.AddWithValue("@publi", publi);
            commande.ExecuteNonQuery();

            // tables du publisher, et leur création quand l'abonné ne les a pas
            commande.CommandText = "SELECT p.name, CASE WHEN m.name IS NULL THEN p.sql END FROM publi.sqlite_master p "
                + "LEFT JOIN main.sqlite_master m ON m.name = p.name WHERE p.type = 'table'";
            var tables = new List<(string nom, string creation)>();
            using (var lecteur = commande.ExecuteReader())
                while (lecteur.Read())
                    tables.Add((lecteur.GetString(0), lecteur.IsDBNull(1) ? null : lecteur.GetString(1)));

            // ajoute les lignes du publisher que l'abonné n'a pas encore
            foreach (var (nom, creation) in tables)
            {
                commande.CommandText = (creation == null ? "" : creation + ";")
                    + $"INSERT INTO main.\"{nom}\" SELECT * FROM publi.\"{nom}\" EXCEPT SELECT * FROM main.\"{nom}\"";
                commande.ExecuteNonQuery();
            }
        }
    }
}
