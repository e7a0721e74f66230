/*
 * Configures Kestrel to run as a Windows service, builds a default CORS policy from configured
 * origins, registers the print service as a singleton along with controllers and Swagger, and then
 * runs the app.
 */
using PrintBridgeService.Services;
using PrintBridgeService;

var builder = WebApplication.CreateBuilder(args);

// Gebruik Kestrel (expliciet, maar het standaard is al)
builder.WebHost.UseKestrel();

// Draaien als Windows Service
builder.Host.UseWindowsService();

// CORS-config
string[] corsOrigins;
if (builder.Environment.IsDevelopment())
{
    // lees uit appsettings.json
    var fromSettings = builder.Configuration["AllowedCorsOrigins"];
    // In development the origins are one semicolon-separated string, so "a; b;" yields ["a", "b"];
    // a missing setting gives an empty list.
    corsOrigins = fromSettings?.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) ?? [];
}
else
{
    // lees uit appsettings.json -> "AllowedCorsOrigins" => array of strings
    corsOrigins = builder.Configuration.GetSection("AllowedCorsOrigins").Get<string[]>() ?? [];

    // stel URL in voor service
    var appUrl = builder.Configuration["Application:applicationUrl"];
    // Only outside development is an explicit URL bound, and only when one is configured;
    // otherwise the host keeps its default URLs.
    if (!string.IsNullOrWhiteSpace(appUrl))
    {
        builder.WebHost.UseUrls(appUrl); 
    }
}

builder.Services.AddCors(options =>
{
    options.AddDefaultPolicy(policy =>
    {
        policy.WithOrigins(corsOrigins)
              .AllowAnyMethod()
              .AllowAnyHeader();
    });
});

builder.Services.AddSingleton<IPrintService, PrintService>();
builder.Services.AddHttpClient();
builder.Services.AddControllers();
builder.Services.AddEndpointsApiExplorer();
builder.Services.AddSwaggerGen();

builder.Services.AddHostedService<Worker>();

var app = builder.Build();

app.UseCors();

if (app.Environment.IsDevelopment())
{
    app.UseSwagger();
    app.UseSwaggerUI();
}

app.MapControllers();

await app.RunAsync();
