using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace Barkodlu.Veritabani;

/// <summary>
/// SQLite sağlayıcısı. Tek kullanıcı kurulumunda veritabanı bu bilgisayardaki bir dosyada durur.
/// </summary>
public sealed class SqliteProvider : IDatabaseProvider
{
    public string Name => "Sqlite";
    public string Title => "SQLite (tek kullanıcı)";

    /// <summary>
    /// Sağlayıcının yerel dosyaları: yerel SQLite kitaplığı.
    /// </summary>
    public IReadOnlyList<string> NativeFiles { get; } = ["e_sqlite3.dll"];

    /// <summary>
    /// The string is passed to EF Core unchanged.
    /// </summary>
    public void Configure(DbContextOptionsBuilder builder, string connectionString) => builder.UseSqlite(connectionString);

    /// <summary>Veritabanı dosyasını açar ve SQLite sürümünü okur. Sorun varsa Türkçe bir mesajla söyler.</summary>
    public async Task<ConnectionTestResult> TestAsync(string connectionString, CancellationToken ct = default)
    {
        try
        {
            // await using disposes the connection and command even when opening or the query
            // throws.
            await using var connection = new SqliteConnection(connectionString);
            await connection.OpenAsync(ct);
            await using var command = connection.CreateCommand();
            // Running a query shows the file can really be used, and it supplies the version for
            // the detail line.
            command.CommandText = "select sqlite_version()";
            var version = Convert.ToString(await command.ExecuteScalarAsync(ct));
            return new ConnectionTestResult(true, $"SQLite veritabanı açıldı ({connection.DataSource}).", $"SQLite {version}");
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // Code 14 is SQLite's "cannot open" result, for example when the folder is missing.
            return new ConnectionTestResult(false, exception is SqliteException { SqliteErrorCode: 14 }
                ? "Veritabanı dosyası açılamadı. Klasörün var olduğunu ve yazma izni olduğunu kontrol edin."
                : $"SQLite hatası: {exception.Message}");
        }
    }
}
