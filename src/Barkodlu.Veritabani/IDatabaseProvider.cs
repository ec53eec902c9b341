using Microsoft.EntityFrameworkCore;

namespace Barkodlu.Veritabani;

/// <summary>
/// Veritabanı sağlayıcısı sözleşmesi.
/// Arayüz ve iş katmanı bu sağlayıcının hangisi olduğunu bilmez: sağlayıcı bağlamı kurar, bağlantıyı dener ve hangi yerel dosyaları gerektirdiğini söyler.
/// </summary>
public interface IDatabaseProvider
{
    /// <summary>
    /// The SQL Server provider's Name is "SqlServer", the same string DatabaseProviders compares
    /// against the settings. Keep the two in step, or the name and the selected provider will
    /// disagree.
    /// </summary>
    string Name { get; }

    /// <summary>Arayüzde gösterilecek okunur ad (ör. "SQL Server").</summary>
    string Title { get; }

    /// <summary>Bu sağlayıcıya yönelik bağlam seçenekleri. Bağlantı yazısı, çözümleme (<see cref="DatabaseConnection"/>) yapılmış hali verilir.</summary>
    void Configure(DbContextOptionsBuilder builder, string connectionString);

    /// <summary>Bağlantıyı dener: erişim + kimlik + (varsa) veritabanı. Hangi sorun varsa Türkçe bir mesajla söyler.</summary>
    Task<ConnectionTestResult> TestAsync(string connectionString, CancellationToken ct = default);

    /// <summary>
    /// Sağlayıcının yanında getirmesi gereken yerel (yönetilmeyen) dosyalar.
    /// </summary>
    IReadOnlyList<string> NativeFiles { get; }
}

/// <summary>
/// Bağlantı denemesi sonucu. <paramref name="Message"/> sorunu Türkçe söyler.
/// </summary>
public sealed record ConnectionTestResult(bool Success, string Message, string? Detail = null);
