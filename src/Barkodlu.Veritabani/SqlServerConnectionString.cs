using Microsoft.Data.SqlClient;

namespace Barkodlu.Veritabani;

/// <summary>
/// SQL Server bağlantı yazısı düzenleme/denetleme. Ham yazı kabul edilir (uzman), ya da sunucu/veritabanı/kimlik alanlarından
/// kurulur.
/// </summary>
public static class SqlServerConnectionString
{
    /// <summary>
    /// Alanlardan bağlantı yazısı kurar: sunucu ("SUNUCU\SQLEXPRESS" ya da "192.168.1.10"), veritabanı ve Windows/SQL kimliği.
    /// Şifreleme varsayılanı sertifika güvenmek (istemci kendinden imzalı sertifikayı reddetmesin diye); üretimde sertifika kurulduktan sonra kapatılabilir.
    /// </summary>
    public static string Build(string server, string database, bool integratedSecurity, string? user = null, string? password = null, bool trustServerCertificate = true)
    {
        if (string.IsNullOrWhiteSpace(server))
        {
            throw new ArgumentException("Sunucu adını yazın (örnek: SUNUCU\\SQLEXPRESS ya da 192.168.1.10).");
        }

        if (string.IsNullOrWhiteSpace(database))
        {
            throw new ArgumentException("Veritabanı adını yazın.");
        }

        // These fields matter only for SQL login. The user name must contain non-blank text, but
        // the password only has to be non-empty, so a password made of spaces is accepted.
        if (!integratedSecurity && (string.IsNullOrWhiteSpace(user) || string.IsNullOrEmpty(password)))
        {
            throw new ArgumentException("SQL kimlik doğrulamasında kullanıcı adı ve parola gerekir.");
        }

        // Encrypt is always Mandatory. The trustServerCertificate flag only decides whether the
        // server certificate is validated, not whether the connection is encrypted. MARS allows
        // several open readers on one connection.
        var builder = new SqlConnectionStringBuilder
        {
            DataSource = server.Trim(),
            InitialCatalog = database.Trim(),
            TrustServerCertificate = trustServerCertificate,
            Encrypt = SqlConnectionEncryptOption.Mandatory,
            ApplicationName = "Barkodlu Ön Muhasebe",
            MultipleActiveResultSets = true
        };

        if (integratedSecurity)
        {
            builder.IntegratedSecurity = true;
        }
        else
        {
            // The checks above guarantee both values are non-null here. The user name is trimmed,
            // but the password is passed unchanged, so leading or trailing spaces stay part of it.
            builder.UserID = user!.Trim();
            builder.Password = password!;
        }

        return builder.ConnectionString;
    }

    /// <summary>Yazıyı çözümler; sorun varsa hata mesajı, yoksa null döndürür. Ham yazıyı denetlemek için.</summary>
    public static string? Validate(string? connectionString)
    {
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            return "Bağlantı yazısı boş.";
        }

        try
        {
            var builder = new SqlConnectionStringBuilder(connectionString);
            // A string can parse without naming a server, so the server is checked separately. A
            // null return means the string is usable.
            return string.IsNullOrWhiteSpace(builder.DataSource) ? "Sunucu adı belirtilmemiş." : null;
        }
        catch (Exception exception) when (exception is ArgumentException or FormatException)
        {
            // Only parse errors become a message. Any other exception propagates to the caller.
            return $"Bağlantı yazısı geçersiz: {exception.Message}";
        }
    }

    /// <summary>
    /// Parolayı gizleyerek gösterim/günlük için: bağlantı yazısındaki parola günlüğe/ekrana düşmesin.
    /// Çözümlenemeyen yazıda sızdırmamak için yazının kendisi yerine sabit bir açıklama döner.
    /// </summary>
    public static string Mask(string connectionString)
    {
        try
        {
            var builder = new SqlConnectionStringBuilder(connectionString);
            // The password is replaced only when one is present, so masking never adds a Password
            // key to a string that had none.
            if (!string.IsNullOrEmpty(builder.Password))
            {
                builder.Password = "••••••";
            }

            return builder.ConnectionString;
        }
        catch (Exception exception) when (exception is ArgumentException or FormatException)
        {
            // No part of the input is returned, not even the parts that did parse.
            return "(geçersiz bağlantı yazısı)";
        }
    }
}
