CREATE TABLE Livres (Titre NVARCHAR(100), Prix FLOAT)
GO
INSERT INTO Livres (Titre, Prix) VALUES
    ('Programmer ADO.NET', 9.99),
    ('SQL Server 2008 pas à pas', 10),
    ('Réplication de fusion', 25.5),
    ('Développer pour Windows Mobile', 30),
    ('Le langage C#', 35.75)
GO
CREATE PROCEDURE ListeLivres @PrixMini DECIMAL(10,2), @PrixMaxi DECIMAL(10,2)
AS
SELECT Titre, Prix FROM Livres WHERE Prix BETWEEN @PrixMini AND @PrixMaxi ORDER BY Prix
GO
