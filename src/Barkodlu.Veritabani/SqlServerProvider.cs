using Barkodlu.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;

namespace Barkodlu.Veritabani;

/// <summary>
/// SQL Server sağlayıcısı. Çok kullanıcı kurulumunda veritabanı bu sunucuda durur; her istasyon aynı veriyi görür.
/// </summary>
public sealed class SqlServerProvider : IDatabaseProvider
{
    public string Name => "SqlServer";
    public string Title => "SQL Server (çok kullanıcı)";

    /// <summary>
    /// Sağlayıcının yerel dosyaları: yerel SQL Server istemcisi (SNI).
    /// </summary>
    public IReadOnlyList<string> NativeFiles { get; } = ["Microsoft.Data.SqlClient.SNI.dll"];

    public void Configure(DbContextOptionsBuilder builder, string connectionString)
    {
        // Bağlantı zaman aşımı kısa tutulur ki sunucuya ulaşılamadığında program takılmasın.
        var normalized = new SqlConnectionStringBuilder(connectionString) { ConnectTimeout = 8 }.ConnectionString;
        // Commands get 30 seconds. This is separate from the 8-second connect limit set above.
        builder.UseSqlServer(normalized, options => options.CommandTimeout(30));
    }

    /// <summary>Bağlantıyı dener: sunucu erişimi + kimlik + (varsa) veritabanı. Hangi sorun varsa Türkçe bir mesajla söyler.</summary>
    public async Task<ConnectionTestResult> TestAsync(string connectionString, CancellationToken ct = default)
    {
        try
        {
            // The test uses the same 8-second connect limit as Configure, so an unreachable server
            // fails here as quickly as it would at runtime.
            var builder = new SqlConnectionStringBuilder(connectionString) { ConnectTimeout = 8 };
            await using var connection = new SqlConnection(builder.ConnectionString);
            await connection.OpenAsync(ct);
            await using var command = connection.CreateCommand();
            command.CommandText = "select @@version";
            // @@version returns several lines. Only the first line is kept as Detail.
            var version = Convert.ToString(await command.ExecuteScalarAsync(ct))?.Split('\n')[0].Trim();
            return new ConnectionTestResult(true, $"SQL Server'a bağlanıldı ({builder.DataSource}).", version);
        }
        catch (SqlException exception)
        {
            // Explain turns known error numbers into plain messages. An unknown number falls back
            // to the number plus the server's own message.
            return new ConnectionTestResult(false, Explain(exception));
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // Cancellation is excluded from this catch. A cancelled test therefore throws to the
            // caller instead of returning a failure result.
            return new ConnectionTestResult(false, $"SQL Server bağlantısı kurulamadı: {exception.Message}");
        }
    }

    /// <summary>
    /// SQL Server hata numarasını Türkçe ve kullanıcıya söyleyecek bir mesaja çevirir.
    /// </summary>
    public static string Explain(SqlException ex) => ex.Number switch
    {
        18456 => "Kullanıcı adı veya parola hatalı (oturum açılamadı).",
        4060 => "Veritabanı bulunamadı ya da bu kullanıcının erişim izni yok.",
        229 or 262 => "Bu kullanıcının bu işlem için izni yok (veritabanı oluşturma izni: dbcreator ya da sysadmin rolü gerekir).",
        18451 or 18452 => "Windows kimliğiyle oturum açma bu sunucuda kabul edilmiyor.",
        -1 or 26 or 40 or 53 or 10060 or 10061 => "Sunucuya ulaşılamadı. Sunucu adını, SQL Server hizmetinin çalıştığını, ağı ve güvenlik duvarını (1433 numaralı kapı) kontrol edin.",
        -2 or 258 => "Sunucuya ulaşılamadı: bağlantı zaman aşımına uğradı. Sunucu adını, ağı ve güvenlik duvarını kontrol edin.",
        _ => $"SQL Server hatası ({ex.Number}): {ex.Message}"
    };
}
