using Kernel.Data;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Services;
using Microsoft.EntityFrameworkCore;
using StackExchange.Redis;

// The code writes DateTime.Now (Kind Local) into timestamp columns.
AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddDbContext<DbContextKernel>(options =>
    options.UseNpgsql(builder.Configuration.GetConnectionString("Kernel")));
builder.Services.AddSwaggerGen();
builder.Services.AddHttpContextAccessor();
if (!string.IsNullOrEmpty(builder.Configuration.GetConnectionString("RedisCache")))
    builder.Services.AddSingleton<IConnectionMultiplexer>(
        ConnectionMultiplexer.Connect(builder.Configuration.GetConnectionString("RedisCache")!));

// Services, one group per part of the program; each joins as its files build.

// -- access and users (issue 20)


// -- simple catalogs (issue 6)


// -- machines, racks, prices, read-only lists, CFDI catalogs (issue 7)


// -- patients, doctors, branches (issue 8)


// -- exam catalog (issue 9)


// -- analytes, precoded texts (issue 10)


// -- profiles, quotes, samplings (issue 11)


// -- agreements, special discounts (issue 12)


// -- work orders (issue 13)


// -- cash (issue 14)


// -- tickets, stickers, results, e-mail (issue 15)


// -- result capture and validation (issue 16)


// -- tracking, legacy samples (issue 17)


// -- microbiology (issue 18)


// -- invoices (issue 19)
builder.Services.AddScoped<IInvoicesService, InvoiceService>();


// -- reports, partner API, lock test (issue 21)


var app = builder.Build();

using (var scope = app.Services.CreateScope())
    scope.ServiceProvider.GetRequiredService<DbContextKernel>().Database.EnsureCreated();

app.UseSwagger();
app.Use(async (context, next) =>
{
    var access = context.RequestServices.GetRequiredService<IAccessService>();
    if (!await access.HasAccess(context))
    {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return;
    }
    await next();
});

app.Run();

public partial class Program { }
