/*
 * Covers provider lookup from settings, DbContext configuration and live connection tests for both
 * providers. It also covers building, validating and masking SQL Server connection strings. The
 * SQLite tests use a temporary file. The SQL Server test starts a local process with python3
 * sqlserver.py and reads its port from standard output.
 */
using System.Diagnostics;
using Barkodlu.Configuration;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Barkodlu.Veritabani.Tests;

public class DatabaseProvidersTests
{
    /// <summary>
    /// The connection defaults to null, so Settings(provider) leaves ConnectionString unset.
    /// </summary>
    private static InstallSettings Settings(string? provider, string? connection = null) =>
        new() { DatabaseProvider = provider, ConnectionString = connection };

    [Fact]
    public void SaglayiciAyarlardanSecilir()
    {
        Assert.Equal(["Sqlite", "SqlServer"], DatabaseProviders.All.Select(p => p.Name));
        // Names match case-insensitively, and an unknown name such as "Oracle" or empty settings
        // fall back to Sqlite.
        Assert.Same(DatabaseProviders.SqlServer, DatabaseProviders.For(Settings("sqlserver")));
        Assert.Same(DatabaseProviders.Sqlite, DatabaseProviders.For(Settings("Oracle")));
        Assert.Same(DatabaseProviders.Sqlite, DatabaseProviders.For(new InstallSettings()));
    }

    [Fact]
    public void BaglamSecilenSaglayiciylaKurulur()
    {
        var sqlServer = new DbContextOptionsBuilder();
        DatabaseProviders.Configure(sqlServer, Settings("SqlServer", "Server=sunucu;Database=Barkodlu;Integrated Security=True"));
        using var context = new DbContext(sqlServer.Options);
        Assert.Equal("Microsoft.EntityFrameworkCore.SqlServer", context.Database.ProviderName);
        // Configure does not pass the SQL Server string through unchanged: the configured string
        // gains Connect Timeout=8.
        Assert.Contains("Connect Timeout=8", context.Database.GetConnectionString());

        var sqlite = new DbContextOptionsBuilder();
        DatabaseProviders.Configure(sqlite, new InstallSettings());
        using var varsayilan = new DbContext(sqlite.Options);
        // With no provider and no connection string, the connection points at barkodlu.db in the
        // program folder.
        Assert.Equal($"Data Source={Path.Combine(AppContext.BaseDirectory, "barkodlu.db")}", varsayilan.Database.GetConnectionString());
    }

    [Fact]
    public async Task SqliteBaglantisiDenenir()
    {
        // A GUID name gives a new file on each run, and opening the connection creates it.
        var file = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.db");
        var result = await DatabaseProviders.TestAsync(Settings("Sqlite", $"Data Source={file}"));
        Assert.True(result.Success, result.Message);
        Assert.StartsWith("SQLite 3.", result.Detail);
        File.Delete(file);

        // The deleted file's path is reused as a folder that does not exist, so SQLite cannot open
        // the file, and the error is mapped to the friendly message.
        result = await DatabaseProviders.TestAsync(Settings("Sqlite", $"Data Source={Path.Combine(file, "yok.db")}"));
        Assert.False(result.Success);
        Assert.StartsWith("Veritabanı dosyası açılamadı.", result.Message);
        // A bare file name without Data Source= must also yield a failed result rather than an
        // exception.
        Assert.False((await DatabaseProviders.TestAsync(Settings("Sqlite", "magaza.db"))).Success);
    }

    [Fact]
    public async Task SqlServerBaglantisiYedekSunucuylaDenenir()
    {
        // Port 0 is passed to the script, and the port it actually listens on arrives as the first
        // line of its output.
        using var server = Process.Start(new ProcessStartInfo("python3", "sqlserver.py 0 sa Gizli.123 Barkodlu")
            { RedirectStandardOutput = true, WorkingDirectory = AppContext.BaseDirectory })!;
        try
        {
            var port = server.StandardOutput.ReadLine();
            Task<ConnectionTestResult> Test(string database, string password) => DatabaseProviders.TestAsync(
                Settings("SqlServer", SqlServerConnectionString.Build($"127.0.0.1,{port}", database, false, "sa", password)));

            var result = await Test("Barkodlu", "Gizli.123");
            Assert.True(result.Success, result.Message);
            Assert.StartsWith("Barkodlu SQL Server yedeği (Python", result.Detail);
            // A wrong password and an unknown database each map to their own message.
            Assert.Equal("Kullanıcı adı veya parola hatalı (oturum açılamadı).", (await Test("Barkodlu", "yanlış")).Message);
            Assert.Equal("Veritabanı bulunamadı ya da bu kullanıcının erişim izni yok.", (await Test("Yok", "Gizli.123")).Message);
        }
        finally
        {
            // Killing the process in finally stops the server even when an assertion fails.
            server.Kill();
        }
    }

    /// <summary>
    /// Each row leaves one required field empty or whitespace-only. StartsWith is used because an
    /// ArgumentException message can carry a parameter-name suffix.
    /// </summary>
    [Theory]
    [InlineData("", "Barkodlu", "sa", "parola", "Sunucu adını yazın")]
    [InlineData("sunucu", " ", "sa", "parola", "Veritabanı adını yazın.")]
    [InlineData("sunucu", "Barkodlu", "sa", "", "SQL kimlik doğrulamasında kullanıcı adı ve parola gerekir.")]
    public void EksikAlanlaBaglantiYazisiKurulmaz(string server, string database, string user, string password, string message) =>
        Assert.StartsWith(message, Assert.Throws<ArgumentException>(() => SqlServerConnectionString.Build(server, database, false, user, password)).Message);

    [Fact]
    public void BaglantiYazisiDenetlenirVeParolasiGizlenir()
    {
        // Spaces around the server name still give a string that Validate accepts, since Validate
        // returns null only when there is no problem.
        var built = SqlServerConnectionString.Build(" sunucu ", "Barkodlu", false, "sa", "Gizli.123");
        Assert.Null(SqlServerConnectionString.Validate(built));
        Assert.Equal("Bağlantı yazısı boş.", SqlServerConnectionString.Validate(" "));
        Assert.Equal("Sunucu adı belirtilmemiş.", SqlServerConnectionString.Validate("Database=Barkodlu"));
        Assert.StartsWith("Bağlantı yazısı geçersiz:", SqlServerConnectionString.Validate("bilinmeyen=1"));

        var masked = SqlServerConnectionString.Mask(built);
        Assert.Contains("Password=••••••", masked);
        Assert.Equal("(geçersiz bağlantı yazısı)", SqlServerConnectionString.Mask("bilinmeyen=1"));
    }
}
