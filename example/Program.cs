// Exemple : example CHAINE_CONNEXION FICHIER.sdf PRIX_MINI PRIX_MAXI
using System;
using System.Data;
using Librairie;

// Writes the title and then one line per row of the ListeDesLivres table, using the Titre and Prix
// columns.
static void Afficher(string titre, DataSet ds)
{
    Console.WriteLine(titre);
    foreach (DataRow livre in ds.Tables["ListeDesLivres"].Rows)
        Console.WriteLine($"  {livre["Titre"]} : {livre["Prix"]}");
}

decimal prixMini = decimal.Parse(args[2]), prixMaxi = decimal.Parse(args[3]);
Afficher("Serveur central :", Utils.SQLServer2008(args[0], prixMini, prixMaxi));
// The merge runs between the two listings, so the second listing reads the local copy after
// synchronisation.
Utils.Synchroniser(args[1]);
Afficher("Copie locale :", Utils.SQLServerCompactEdition("Data Source=" + args[1], prixMini, prixMaxi));
