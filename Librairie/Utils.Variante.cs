/*
 * Loads books whose price lies between two bounds into a DataSet table named "ListeDesLivres",
 * either from SQL Server through a stored procedure or from a local SQL Server Compact file
 * through query text kept in resources. Synchroniser fills that local file from the server
 * publication by replication, creating the file first when it is absent.
 */
namespace Librairie
{
    using System.Data ;
    using System.Data.SqlClient;
    using System.Data.SqlServerCe;
    using System.IO ;
    using Librairie.Properties ;
    using Librairie ;
    public class Utils
    {
        public static DataSet SQLServer2008(string chaineConnexion, decimal prixMini, decimal prixMaxi)
        {
            DataSet JeuDonnees = new DataSet() ;
            using SqlConnection Cnn = new SqlConnection(chaineConnexion);
            Cnn.Open();
            SqlCommand Cmd = Cnn.CreateCommand();
            // The parameter names added below must match the ones declared by this stored
            // procedure.
            Cmd.CommandText = "ListeLivres";
            Cmd.CommandType = CommandType.StoredProcedure;
            Cmd.Parameters.AddWithValue("@PrixMini", prixMini);
            Cmd.Parameters.AddWithValue("@PrixMaxi", prixMaxi);
            SqlDataAdapter Dtp = new SqlDataAdapter(Cmd);
            // Both query methods use this table name, so callers read the result by it whichever
            // source they chose.
            Dtp.Fill(JeuDonnees, "ListeDesLivres");
            Cnn.Close();
            return JeuDonnees ;
        }
        public static void Synchroniser(string sdfFile)
        {
            //updates the local db with the latest values in the server's sql server db
            using SqlCeReplication repl = new SqlCeReplication();
            repl.InternetUrl = "http://dbserver.example/SQLCE/sqlcesa35.DLL/sqlcesa35.dll";
            repl.Publisher = "dbserver.example\\SQL2008";
            repl.PublisherDatabase = "bMSPress";
            repl.PublisherSecurityMode = SecurityType.NTAuthentication;
            repl.Publication = "Publication MSPress";
            repl.Subscriber = "Subscription MSPress";
            repl.SubscriberConnectionString = string.Format ("Data Source={0}", sdfFile);
            // A new subscription and database are created only when the file is missing; an
            // existing file keeps its subscription and is just synchronized.
            if (File.Exists(sdfFile) == false)
            {
                repl.AddSubscription(AddOption.CreateDatabase);
            }
            repl.CompressionLevel = 2;
            repl.Synchronize();
        }
        public static DataSet SQLServerCompactEdition(string chaineConnexion, decimal prixMini, decimal prixMaxi)
        {
            DataSet JeuDonnees = new DataSet() ;
            using SqlCeConnection Cnn = new SqlCeConnection (chaineConnexion);
            Cnn.Open();
            SqlCeCommand Cmd = Cnn.CreateCommand();
            // SQL Server Compact has no stored procedures, so the same query is sent as plain text
            // with the same parameter names.
            Cmd.CommandText = Librairie.Properties.Resources.ListeLivres;
            Cmd.CommandType = CommandType.Text;
            Cmd.Parameters.AddWithValue("@PrixMini", prixMini);
            Cmd.Parameters.AddWithValue("@PrixMaxi", prixMaxi);
            SqlCeDataAdapter Dtp = new SqlCeDataAdapter(Cmd);
            Dtp.Fill(JeuDonnees, "ListeDesLivres");
            Cnn.Close();
            return JeuDonnees ;
        }
    }
}
