using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Api;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Factories;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Logger;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Web.Framework.Infrastructure.Extensions;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Infrastructure;

/// <summary>
/// Represents plugin services registration
/// </summary>
public class NopStartup : INopStartup
{
    /// <summary>
    /// Add and configure any of the middleware
    /// </summary>
    /// <param name="services">Collection of service descriptors</param>
    /// <param name="configuration">Configuration root of the application</param>
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        // Register the Handlerbund API client
        services.AddHttpClient<HaendlerbundApiClient>().WithProxy();

        // Services
        services.AddScoped<IHandlerbundSyncService, HandlerbundSyncService>();
        services.AddScoped<IHbDocumentService, HbDocumentService>();
        services.AddScoped<IHbLogService, HbLogService>();
        services.AddScoped<IHbHistoryService, HbHistoryService>();

        // Factory
        services.AddScoped<IHandlerbundModelFactory, HandlerbundModelFactory>();

        // Plugin
        services.AddScoped<TestDataPlugin>();

        // Logger
        services.AddScoped<FNSLogger>(_ => new FNSLogger(true));
    }

    /// <summary>
    /// Configure the using of added middleware
    /// </summary>
    /// <param name="application">Builder for configuring an application's request pipeline</param>
    public void Configure(IApplicationBuilder application)
    {

    }

    /// <summary>
    /// Gets order of this startup configuration implementation
    /// </summary>
    public int Order => 3000;
}
