using Barkodlu.Configuration;
using Microsoft.EntityFrameworkCore;

namespace Barkodlu.Veritabani;

/// <summary>
/// Uygulamanın konuştuğu veritabanı sağlayıcısı. Hangisinin seçileceğine ayarlar karar verir (<see cref="DatabaseConnection"/>);
/// <see cref="DbContext"/> seçenekleri burada seçilen sağlayıcıyla kurulur.
/// </summary>
public static class DatabaseProviders
{
    public static IDatabaseProvider Sqlite { get; } = new SqliteProvider();
    public static IDatabaseProvider SqlServer { get; } = new SqlServerProvider();

    /// <summary>
    /// Sqlite and SqlServer are declared above this line, so they are already set when this list is
    /// built. Static initializers run in text order, so moving this line up would fill the list
    /// with nulls.
    /// </summary>
    public static IReadOnlyList<IDatabaseProvider> All { get; } = [Sqlite, SqlServer];

    /// <summary>Ayarlara göre sağlayıcı. Tanınmayan değer varsayılan olarak SQLite'tır.</summary>
    public static IDatabaseProvider For(InstallSettings settings)
    {
        var (provider, _) = DatabaseConnection.ResolveActiveConnection(settings);
        // Only "SqlServer" in any letter case selects SQL Server. Any other value, including null,
        // falls back to SQLite.
        return string.Equals(provider, "SqlServer", StringComparison.OrdinalIgnoreCase) ? SqlServer : Sqlite;
    }

    public static void Configure(DbContextOptionsBuilder builder, InstallSettings settings)
    {
        // This must use the same rule as For, so the provider configured here is the one For
        // returns.
        var (provider, connection) = DatabaseConnection.ResolveActiveConnection(settings);
        (string.Equals(provider, "SqlServer", StringComparison.OrdinalIgnoreCase) ? SqlServer : Sqlite).Configure(builder, connection);
    }

    public static Task<ConnectionTestResult> TestAsync(InstallSettings settings, CancellationToken ct = default) =>
        For(settings).TestAsync(DatabaseConnection.Resolve(settings), ct);
}
