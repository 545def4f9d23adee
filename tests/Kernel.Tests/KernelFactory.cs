using Kernel.Data;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Kernel.Tests;

/// <summary>
/// Starts the program itself on a database of its own (one per test class), from the host's folder so that
/// Storage/ resolves as it does for `dotnet run`; the database is dropped when the class is done.
/// </summary>
public class KernelFactory : WebApplicationFactory<Program>
{
    public static readonly string HostFolder = FindHostFolder();
    private readonly string _database = "kernel_test_" + Guid.NewGuid().ToString("N")[..12];

    static KernelFactory()
    {
        Directory.SetCurrentDirectory(HostFolder);
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseContentRoot(HostFolder);
        builder.UseSetting("ConnectionStrings:Kernel",
            $"Host=127.0.0.1;Port=5432;Database={_database};Username=postgres;Password=postgres");
        foreach (var (key, value) in Settings)
            builder.UseSetting(key, value);
    }

    /// <summary>Settings a test class needs other than appsettings.json's.</summary>
    public Dictionary<string, string> Settings { get; } = new();

    /// <summary>Runs a call in its own scope, as a request would.</summary>
    public async Task<TResult> Call<TService, TResult>(Func<TService, Task<TResult>> call) where TService : notnull
    {
        using var scope = Services.CreateScope();
        return await call(scope.ServiceProvider.GetRequiredService<TService>());
    }

    public async Task Call<TService>(Func<TService, Task> call) where TService : notnull
    {
        using var scope = Services.CreateScope();
        await call(scope.ServiceProvider.GetRequiredService<TService>());
    }

    /// <summary>Direct access to the data, to make rows for a test and read back what a call wrote.</summary>
    public async Task<TResult> Data<TResult>(Func<DbContextKernel, Task<TResult>> work)
    {
        using var scope = Services.CreateScope();
        return await work(scope.ServiceProvider.GetRequiredService<DbContextKernel>());
    }

    public override async ValueTask DisposeAsync()
    {
        using (var scope = Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<DbContextKernel>().Database.EnsureDeletedAsync();
        await base.DisposeAsync();
    }

    private static string FindHostFolder()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "Kernel.Api")))
            dir = dir.Parent;
        return Path.Combine(dir!.FullName, "Kernel.Api");
    }
}
