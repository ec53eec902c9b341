namespace Barkodlu.Configuration;

/// <summary>Kurulum ayarları: hangi veritabanı sağlayıcısı ("Sqlite" ya da "SqlServer") ve bağlantı yazısı.</summary>
public sealed class InstallSettings
{
    /// <summary>
    /// Null or blank is treated as SQLite.
    /// </summary>
    public string? DatabaseProvider { get; set; }
    public string? ConnectionString { get; set; }
}
