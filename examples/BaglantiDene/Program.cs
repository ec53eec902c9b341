/*
 * Lists every registered database provider with its native files, then builds install settings
 * from the command-line arguments. When more than two arguments are given, the second and third
 * are taken as server and database and a SQL Server connection string is composed from them. The
 * chosen provider is then resolved, a SQL Server string is checked, and a short-lived DbContext
 * shows which EF Core provider and connection the settings produce, with the SQL Server password
 * masked. Finally the provider's connection test runs, and the exit code is 0 on success and 1 on
 * any failure.
 */
using Barkodlu.Configuration;
using Barkodlu.Veritabani;
using Microsoft.EntityFrameworkCore;

// Kurulum ekranının yaptığı: sağlayıcıları listeler, ayarlardan bağlamı kurar ve bağlantıyı dener.
// Kullanım: <sağlayıcı> <bağlantı yazısı>  ya da  SqlServer <sunucu> <veritabanı> [<kullanıcı> <parola>]
foreach (var item in DatabaseProviders.All)
{
    Console.WriteLine($"{item.Name}: {item.Title} [{string.Join(", ", item.NativeFiles)}]");
}

var settings = new InstallSettings { DatabaseProvider = args.ElementAtOrDefault(0), ConnectionString = args.ElementAtOrDefault(1) };
if (args.Length > 2)
{
    // With exactly three arguments, args.Length < 4 selects Windows authentication. A missing
    // field makes Build throw ArgumentException, whose message is printed before exiting with 1.
    try
    {
        // Kullanıcı verilmezse Windows kimliği.
        settings.ConnectionString = SqlServerConnectionString.Build(args[1], args[2], args.Length < 4, args.ElementAtOrDefault(3), args.ElementAtOrDefault(4));
    }
    catch (ArgumentException exception)
    {
        Console.WriteLine(exception.Message);
        return 1;
    }
}

var provider = DatabaseProviders.For(settings);
Console.WriteLine($"Sağlayıcı: {provider.Title}");
// Validate returns null for an acceptable string, so the { } pattern only binds a non-null problem
// message.
if (provider == DatabaseProviders.SqlServer && SqlServerConnectionString.Validate(settings.ConnectionString) is { } problem)
{
    Console.WriteLine(problem);
    return 1;
}

var options = new DbContextOptionsBuilder();
DatabaseProviders.Configure(options, settings);
// The context is used only to read back what Configure set, and it is disposed before the real
// connection test.
using (var context = new DbContext(options.Options))
{
    var connection = context.Database.GetConnectionString()!;
    Console.WriteLine($"EF Core: {context.Database.ProviderName}");
    Console.WriteLine($"Bağlantı: {(provider == DatabaseProviders.SqlServer ? SqlServerConnectionString.Mask(connection) : connection)}");
}

var result = await DatabaseProviders.TestAsync(settings);
Console.WriteLine($"{(result.Success ? "Başarılı" : "Başarısız")}: {result.Message}");
if (result.Detail is not null)
{
    Console.WriteLine(result.Detail);
}

return result.Success ? 0 : 1;
