namespace Barkodlu.Configuration;

/// <summary>Ayarlardan etkin sağlayıcıyı ve çözümlenmiş bağlantı yazısını bulur.</summary>
public static class DatabaseConnection
{
    /// <summary>
    /// Sağlayıcı adı (boşsa "Sqlite") ve bağlantı yazısı. Bağlantı yazısı olmayan SQLite kurulumu programın klasöründeki
    /// barkodlu.db dosyasını kullanır; başka her yazı olduğu gibi verilir.
    /// </summary>
    public static (string Provider, string Connection) ResolveActiveConnection(InstallSettings settings)
    {
        // A blank provider name means SQLite. Other names are passed on unchecked.
        var provider = string.IsNullOrWhiteSpace(settings.DatabaseProvider) ? "Sqlite" : settings.DatabaseProvider;
        // The name check ignores case. SQL Server with an empty string gets no default and returns
        // "".
        if (string.IsNullOrWhiteSpace(settings.ConnectionString) && !string.Equals(provider, "SqlServer", StringComparison.OrdinalIgnoreCase))
        {
            return (provider, $"Data Source={Path.Combine(AppContext.BaseDirectory, "barkodlu.db")}");
        }

        // A null string becomes "", so callers never receive null.
        return (provider, settings.ConnectionString ?? "");
    }

    public static string Resolve(InstallSettings settings) => ResolveActiveConnection(settings).Connection;
}
