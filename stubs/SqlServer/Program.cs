// Stand-in for SQL Server 2008: answers on 127.0.0.1:PORT the TDS that System.Data.SqlClient
// uses to call a stored procedure, on a SQLite copy of the database made from SCRIPT.sql.
// Usage: SqlServer PORT SCRIPT.sql (port 0: any free port); prints the port once ready.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

string fichier = Path.Combine(Environment.GetEnvironmentVariable("SQLSERVER_DATA") ?? ".",
    Path.GetFileNameWithoutExtension(args[1]) + ".db");
string chaineConnexion = "Data Source=" + fichier;
var procedures = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

// la base est refaite à chaque démarrage ; une procédure est gardée par son nom
File.Delete(fichier);
using (var connexion = new SqliteConnection(chaineConnexion))
{
    connexion.Open();
    foreach (string lot in Regex.Split(File.ReadAllText(args[1]), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
    {
        Match m = Regex.Match(lot, @"^\s*CREATE\s+PROC(?:EDURE)?\s+(\w+).*?\bAS\b(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        if (m.Success)
            procedures[m.Groups[1].Value] = m.Groups[2].Value;
        else if (lot.Trim() != "")
            new SqliteCommand(lot, connexion).ExecuteNonQuery();
    }
}

var ecoute = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
ecoute.Start();
Console.WriteLine(((IPEndPoint)ecoute.LocalEndpoint).Port);
while (true)
{
    TcpClient client = ecoute.AcceptTcpClient();
    new Thread(() => Servir(client)).Start();
}

void Servir(TcpClient client)
{
    using NetworkStream flux = client.GetStream();
    try
    {
        while (true)
        {
            var (type, message) = Lire(flux);
            if (type == 0x12) // pre-login : VERSION 10.0, ENCRYPTION non gérée
                Envoyer(flux, [0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 10, 0, 0, 0, 0, 0, 2]);
            else if (type == 0x10) // login7 : LOGINACK puis DONE
            {
                byte[] nom = Encoding.Unicode.GetBytes("SqlServer");
                var sortie = new MemoryStream();
                var w = new BinaryWriter(sortie);
                w.Write((byte)0xAD); w.Write((ushort)(10 + nom.Length)); w.Write([1, 0x73, 0x0B, 0, 3, (byte)(nom.Length / 2)]);
                w.Write(nom); w.Write([10, 0, 0, 0]);
                Fin(w, 0, 0);
                Envoyer(flux, sortie.ToArray());
            }
            else if (type == 0x03)
                Envoyer(flux, Executer(message));
        }
    }
    catch (EndOfStreamException) { }
    catch (IOException) { }
}

// appel RPC : nom de la procédure puis paramètres décimaux (NUMERICN / DECIMALN)
byte[] Executer(byte[] m)
{
    int p = BitConverter.ToInt32(m, 0);
    int n = BitConverter.ToUInt16(m, p);
    string procedure = Encoding.Unicode.GetString(m, p + 2, 2 * n);
    p += 2 + 2 * n + 2;
    using var connexion = new SqliteConnection(chaineConnexion);
    connexion.Open();
    // The procedure body runs as SQLite SQL, not T-SQL, and an unknown name throws
    // KeyNotFoundException where SQL Server sends back an error.
    var commande = new SqliteCommand(procedures[procedure], connexion);
    while (p < m.Length)
    {
        string nom = Encoding.Unicode.GetString(m, p + 1, 2 * m[p]);
        p += 1 + 2 * m[p] + 1;
        // Only NUMERICN and DECIMALN parameters are read and any other type throws, unlike SQL
        // Server, which accepts every type.
        if (m[p] != 0x6C && m[p] != 0x6A)
            throw new NotSupportedException("type " + m[p]);
        int echelle = m[p + 3], longueur = m[p + 4];
        p += 5;
        decimal valeur = 0;
        for (int i = longueur - 1; i > 0; i--)
            valeur = valeur * 256 + m[p + i];
        if (longueur > 0 && m[p] == 0)
            valeur = -valeur;
        commande.Parameters.AddWithValue(nom, longueur == 0 ? DBNull.Value : (double)(valeur / (decimal)Math.Pow(10, echelle)));
        p += longueur;
    }

    // COLMETADATA (NVARCHAR ou FLTN), ROW..., DONE
    using SqliteDataReader lecteur = commande.ExecuteReader();
    var sortie = new MemoryStream();
    var w = new BinaryWriter(sortie);
    var texte = new bool[lecteur.FieldCount];
    w.Write((byte)0x81); w.Write((ushort)texte.Length);
    for (int i = 0; i < texte.Length; i++)
    {
        // Columns are described as NVARCHAR for strings and float otherwise, not with the column's
        // declared type as SQL Server would send.
        texte[i] = lecteur.GetFieldType(i) == typeof(string);
        w.Write(0); w.Write((ushort)1);
        w.Write(texte[i] ? [0xE7, 0x40, 0x1F, 9, 4, 0xD0, 0, 0x34] : new byte[] { 0x6D, 8 });
        w.Write((byte)lecteur.GetName(i).Length); w.Write(Encoding.Unicode.GetBytes(lecteur.GetName(i)));
    }
    long lignes = 0;
    for (; lecteur.Read(); lignes++)
    {
        w.Write((byte)0xD1);
        for (int i = 0; i < texte.Length; i++)
        {
            if (lecteur.IsDBNull(i))
                w.Write(texte[i] ? [0xFF, 0xFF] : new byte[] { 0 });
            else if (texte[i])
            {
                byte[] valeur = Encoding.Unicode.GetBytes(lecteur.GetString(i));
                w.Write((ushort)valeur.Length); w.Write(valeur);
            }
            else
            {
                w.Write((byte)8); w.Write(lecteur.GetDouble(i));
            }
        }
    }
    Fin(w, 0x10, lignes);
    return sortie.ToArray();
}

void Fin(BinaryWriter w, ushort etat, long lignes)
{
    w.Write((byte)0xFD); w.Write(etat); w.Write((ushort)0); w.Write(lignes);
}

// un message : paquets de 8 octets d'en-tête jusqu'au bit de fin (0x01)
(byte, byte[]) Lire(Stream flux)
{
    var message = new MemoryStream();
    var entete = new byte[8];
    do
    {
        flux.ReadExactly(entete);
        var paquet = new byte[(entete[2] << 8 | entete[3]) - 8];
        flux.ReadExactly(paquet);
        message.Write(paquet);
    } while ((entete[1] & 1) == 0);
    return (entete[0], message.ToArray());
}

void Envoyer(Stream flux, byte[] message)
{
    for (int debut = 0, id = 1; debut < message.Length; debut += 4088, id++)
    {
        int taille = Math.Min(4088, message.Length - debut);
        flux.Write([4, (byte)(debut + taille == message.Length ? 1 : 0), (byte)((taille + 8) >> 8), (byte)(taille + 8), 0, 0, (byte)id, 0]);
        flux.Write(message, debut, taille);
    }
}
