using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO;

namespace Librairie
{
    /// <summary>
    /// Static helpers that read book lists and synchronise the device database.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// Lists books priced between prixMini and prixMaxi from the central server through the
        /// ListeLivres stored procedure.
        /// </summary>
        public static DataSet SQLServer2008(string chaineConnexion, decimal prixMini, decimal prixMaxi)
        {
            DataSet ds = new DataSet();

            using SqlConnection connexion = new SqlConnection(chaineConnexion);

            // ouvre la connexion
            connexion.Open();

            SqlCommand commande = connexion.CreateCommand();

            // prépare la commande
            commande.CommandText = "ListeLivres";
            commande.CommandType = CommandType.StoredProcedure;
            // These names must match the parameters of the ListeLivres procedure; AddWithValue
            // sends both bounds typed as decimal.
            commande.Parameters.AddWithValue("@PrixMini", prixMini);
            commande.Parameters.AddWithValue("@PrixMaxi", prixMaxi);

            // exécution de la commande.
            SqlDataAdapter adaptateur = new SqlDataAdapter(commande);
            // Fill uses the connection as already opened, so it stays open afterwards, and the
            // rows land in a table named "ListeDesLivres" that callers look up by name.
            adaptateur.Fill(ds, "ListeDesLivres");

            connexion.Close();

            return ds;
        }

        /// <summary>
        /// Merges the local sdf file with the publication; when the file does not exist yet, the
        /// subscription creates it before the first synchronisation.
        /// </summary>
        public static void Synchroniser(string sdfFile)
        { 
            // 00 Création du réplicateur.
            using SqlCeReplication repl = new SqlCeReplication();

            // 01 Adresse du serveur.
            repl.InternetUrl = "http://dbserver.example/SQLCE/sqlcesa35.DLL/sqlcesa35.dll";

            // 02 Nom de l’instance du serveur SQL Server.
            repl.Publisher = @"dbserver.example\SQL2008";

            // 03 Le nom de la base de données du publisher.
            repl.PublisherDatabase = "bMSPress";

            // (La sécurité est gérée avec l'authentification Windows.)
            repl.PublisherSecurityMode = SecurityType.NTAuthentication;

            // 05 Le nom de la publication. 
            repl.Publication = "Publication MSPress";

            // 06 Le nom de la souscription.
            repl.Subscriber = "Subscription MSPress";

            // 07 La chaine de connexion.
            repl.SubscriberConnectionString =  string.Format(@"Data Source={0}", sdfFile);

            // 08 Indique s’il faut créer une base de données (sdf) si cela n’a pas déjà été fait.
            if (!File.Exists(sdfFile))
                repl.AddSubscription(AddOption.CreateDatabase );

            // 02 Facteur de compression (optionnel et inutile ici)
            repl.CompressionLevel = 2;

            // 03 Lecture des abonnements sur le Publisher, et synhronisation.
            repl.Synchronize();
        }

        /// <summary>
        /// Same listing as SQLServer2008, but read from the local compact database through a stored
        /// query.
        /// </summary>
        public static DataSet SQLServerCompactEdition(string chaineConnexion, decimal prixMini, decimal prixMaxi)
        {
            DataSet ds = new DataSet();

            using SqlCeConnection connexion = new SqlCeConnection(chaineConnexion);

            // ouvre la connexion
            connexion.Open();

            SqlCeCommand commande = connexion.CreateCommand();

            // prépare la commande
            commande.CommandText = Librairie.Properties.Resources.ListeLivres;
            // The query text is the ListeLivres resource string, so it must use the same @PrixMini
            // and @PrixMaxi names bound below.
            commande.CommandType = CommandType.Text;
            commande.Parameters.AddWithValue("@PrixMini", prixMini);
            commande.Parameters.AddWithValue("@PrixMaxi", prixMaxi);

            // exécution de la commande.
            SqlCeDataAdapter adaptateur = new SqlCeDataAdapter(commande);
            adaptateur.Fill(ds, "ListeDesLivres");

            connexion.Close();

            return ds;
        }
    }
}
