using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Librairie;
using Microsoft.Data.Sqlite;
using Xunit;

// Démarre le stand-in SQL Server sur le bMSPress.sql livré, dans un dossier temporaire.
public sealed class Serveur : IDisposable
{
    public readonly string Dossier = Directory.CreateTempSubdirectory().FullName;
    public readonly string ChaineConnexion;
    readonly Process processus;

    public Serveur()
    {
        // le serveur et le stand-in SqlServerCe des tests lisent le même dossier
        Environment.SetEnvironmentVariable("SQLSERVER_DATA", Dossier);
        // Port 0 lets the server pick a free port. Both relative paths assume the test output
        // folder is the working directory.
        processus = Process.Start(new ProcessStartInfo("dotnet", ["SqlServer.dll", "0", "../../../../Librairie/bMSPress.sql"]) { RedirectStandardOutput = true });
        // ReadLine blocks until the server prints its port, which it does only after the script
        // has been run.
        ChaineConnexion = $"Data Source=127.0.0.1,{processus.StandardOutput.ReadLine()};Initial Catalog=bMSPress;User ID=sa;Password=x";
    }

    public void Dispose()
    {
        processus.Kill();
        Directory.Delete(Dossier, true);
    }
}

public class UtilsTests(Serveur serveur) : IClassFixture<Serveur>
{
    /// <summary>
    /// Invariant formatting keeps the decimal point, so a price shows as 25.5 in any culture.
    /// </summary>
    static string[] Livres(DataSet ds) =>
        ds.Tables["ListeDesLivres"].Rows.Cast<DataRow>().Select(r => FormattableString.Invariant($"{r["Titre"]} {r["Prix"]}")).ToArray();

    [Fact]
    public void SQLServer2008ListeLesLivresDeLaFourchette()
    {
        Assert.Equal(["SQL Server 2008 pas à pas 10", "Réplication de fusion 25.5", "Développer pour Windows Mobile 30"],
            Livres(Utils.SQLServer2008(serveur.ChaineConnexion, 10m, 30m)));
    }

    [Fact]
    public void SynchroniserCreeLaCopiePuisFusionne()
    {
        string sdf = Path.Combine(serveur.Dossier, "synchro.sdf");
        Utils.Synchroniser(sdf);
        Assert.Equal(5, Livres(Utils.SQLServerCompactEdition("Data Source=" + sdf, 0m, 1000m)).Length);

        using (var publisher = new SqliteConnection($"Data Source={serveur.Dossier}/bMSPress.db;Pooling=False"))
        {
            publisher.Open();
            // The price of 500 is outside the 10–30 and 12–35 ranges of the other tests, so this
            // row leaves them unchanged whatever the test order.
            new SqliteCommand("INSERT INTO Livres VALUES ('Nouveau', 500)", publisher).ExecuteNonQuery();
        }
        // Rows are added with EXCEPT, so only the new row is added: 5 + 1 = 6.
        Utils.Synchroniser(sdf);
        string[] livres = Livres(Utils.SQLServerCompactEdition("Data Source=" + sdf, 0m, 1000m));
        Assert.Equal(6, livres.Length);
        Assert.Equal("Nouveau 500", livres[^1]);
    }

    [Fact]
    public void SQLServerCompactEditionListeLaMemeFourchette()
    {
        string sdf = Path.Combine(serveur.Dossier, "liste.sdf");
        Utils.Synchroniser(sdf);
        Assert.Equal(["Réplication de fusion 25.5", "Développer pour Windows Mobile 30"],
            Livres(Utils.SQLServerCompactEdition("Data Source=" + sdf, 12m, 35m)));

        // copie sans table Livres : la requête échoue et le fichier ne reste pas ouvert
        string vide = Path.Combine(serveur.Dossier, "vide.sdf");
        // vide.sdf was never synchronised, so it has no Livres table.
        Assert.ThrowsAny<DbException>(() => Utils.SQLServerCompactEdition("Data Source=" + vide, 12m, 35m));
        SqliteConnection.ClearAllPools();
        // This relies on Linux /proc and checks that no open descriptor of the process still
        // points at the file.
        Assert.DoesNotContain(vide, Directory.GetFiles("/proc/self/fd").Select(fd => new FileInfo(fd).LinkTarget));
    }
}
