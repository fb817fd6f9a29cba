// Stand-in for the nopCommerce host: it loads the plug-in, does nopCommerce's part and no more, and serves
// the stand-ins of the two outside servers (Händlerbund interface, licence service). See README.
using System.Text.Json;
using System.Text.RegularExpressions;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts;
using Microsoft.Extensions.FileProviders;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Services.Topics;
using NopHost;

var builder = WebApplication.CreateBuilder(args);
var services = builder.Services;

services.AddControllersWithViews()
    .AddApplicationPart(PluginDatabase.Assembly)
    .AddRazorRuntimeCompilation(options => options.FileProviders.Add(new PhysicalFileProvider(AppContext.BaseDirectory)));
services.AddHttpContextAccessor();

// The host's data and services
var connectionString = builder.Configuration.GetConnectionString("NopHost");
var databaseFile = new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder(connectionString).DataSource;
databaseFile = Path.Combine(builder.Environment.ContentRootPath, databaseFile);
Directory.CreateDirectory(Path.GetDirectoryName(databaseFile)!);
// The database file is deleted at every start, so each run begins with an empty plug-in database,
// unlike a nopCommerce install, which keeps its data.
File.Delete(databaseFile);
services.AddSingleton(new PluginDatabase($"Data Source={databaseFile}"));
services.AddSingleton<PluginManager>();
services.AddSingleton<IPluginService>(provider => provider.GetRequiredService<PluginManager>());
services.AddSingleton<HostData>();
services.AddScoped(typeof(IRepository<>), typeof(Repository<>));
services.AddScoped<ISettingService, SettingService>();
services.AddScoped<LocalizationService>();
services.AddScoped<ILocalizationService>(provider => provider.GetRequiredService<LocalizationService>());
services.AddScoped<ILocalizedEntityService>(provider => provider.GetRequiredService<LocalizationService>());
services.AddScoped<ILanguageService>(provider => provider.GetRequiredService<LocalizationService>());
services.AddScoped<StoreContext>();
services.AddScoped<IStoreContext>(provider => provider.GetRequiredService<StoreContext>());
services.AddScoped<IStoreService>(provider => provider.GetRequiredService<StoreContext>());
services.AddScoped<IStoreMappingService>(provider => provider.GetRequiredService<StoreContext>());
services.AddScoped<IWorkContext>(provider => provider.GetRequiredService<StoreContext>());
services.AddScoped<TopicService>();
services.AddScoped<ITopicService>(provider => provider.GetRequiredService<TopicService>());
services.AddScoped<ITopicTemplateService>(provider => provider.GetRequiredService<TopicService>());
services.AddScoped<IUrlRecordService>(provider => provider.GetRequiredService<TopicService>());
services.AddScoped<MiscServices>();
foreach (var type in new[] { typeof(IScheduleTaskService), typeof(IGenericAttributeService), typeof(INotificationService), typeof(IDateTimeHelper),
             typeof(IPermissionService), typeof(IStaticCacheManager), typeof(INopFileProvider), typeof(Nop.Services.Logging.ILogger) })
    services.AddScoped(type, provider => provider.GetRequiredService<MiscServices>());
services.AddScoped<IEventPublisher, EventPublisher>();

// The plug-in: its startup, and every consumer of its assembly
foreach (var startup in PluginDatabase.Assembly.GetTypes().Where(type => typeof(INopStartup).IsAssignableFrom(type) && !type.IsAbstract))
    ((INopStartup)Activator.CreateInstance(startup)!).ConfigureServices(services, builder.Configuration);
foreach (var consumer in PluginDatabase.Assembly.GetTypes().Where(type => !type.IsAbstract))
    foreach (var contract in consumer.GetInterfaces().Where(contract => contract.IsGenericType && contract.GetGenericTypeDefinition() == typeof(IConsumer<>)))
        services.AddScoped(contract, consumer);

var app = builder.Build();
// Plug-in code that resolves services through EngineContext gets the request's scope while a
// request is running, and null outside one.
EngineContext.Current.ServiceProvider = app.Services;
EngineContext.Current.RequestServices = () => app.Services.GetRequiredService<IHttpContextAccessor>().HttpContext?.RequestServices;

app.UseRouting();

// Stand-in of the Händlerbund interface: answers computed from the request and the data folder
var dataFolder = Path.Combine(builder.Environment.ContentRootPath, builder.Configuration["Haendlerbund:DataFolder"]!);
app.MapGet("/haendlerbund/", (HttpRequest request) =>
{
    var shops = JsonSerializer.Deserialize<HaendlerbundShops>(File.ReadAllText(Path.Combine(dataFolder, "shops.json")))!;
    var names = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(dataFolder, "documents.json")))!;
    string Query(string name) => request.Query[name].ToString().Trim();

    if (Query("APIkey") != shops.ApiKey)
        return Results.Text("WRONG_API_KEY");
    if (!shops.Shops.TryGetValue(Query("AccessToken"), out var documentIds))
        return Results.Text("SHOP_NOT_FOUND");
    if (Query("action") == "documents")
        return Results.Json(documentIds.ToDictionary(id => id, id => names[id]));
    if (!documentIds.Contains(Query("did")))
        return Results.Text("DOCUMENT_NOT_AVAILABLE");

    var languages = Directory.GetFiles(dataFolder, Query("did") + ".*.html").Select(file => Path.GetFileName(file).Split('.')[1]).Order().ToList();
    if (Query("action") == "languages")
        return Results.Json(new { languages });
    if (Query("action") != "text")
        return Results.BadRequest();

    var language = Query("lang") is "" or "automatic" ? "de" : Query("lang").ToLowerInvariant();
    if (!languages.Contains(language))
        return Results.Text("LANG_NOT_AVAILABLE");

    var text = File.ReadAllText(Path.Combine(dataFolder, $"{Query("did")}.{language}.html"));
    return Results.Text(Query("mode") == "classes" ? text : Regex.Replace(text, @"\s+class=""[^""]*""", string.Empty), "text/html");
});

// Stand-in of the licence service: it refuses every request
app.MapPost("/license/{**action}", () => Results.Text("The licence stand-in confirms nothing.", statusCode: StatusCodes.Status403Forbidden));

app.MapControllerRoute("areas", "{area:exists}/{controller=Home}/{action=Index}/{id?}");
app.MapControllerRoute("topic", "{seName}", new { controller = "Storefront", action = "Topic" });
app.MapControllerRoute("default", "{controller=Storefront}/{action=Index}/{id?}");

app.Run();

/// <summary>The Händlerbund stand-in's API key and its shops: access token → offered document ids.</summary>
public record HaendlerbundShops(string ApiKey, Dictionary<string, List<string>> Shops);

/// <summary>Lets the tests start the host.</summary>
public partial class Program;
