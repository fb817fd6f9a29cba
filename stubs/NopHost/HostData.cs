// Stand-in for nopCommerce's data layer and plug-in manager: the plug-in's tables live in SQLite, made by
// the plug-in's own migrations (FluentMigrator) at install; IRepository<T> is linq2db over that database.
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using FluentMigrator.Runner;
using LinqToDB;
using LinqToDB.Async;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;
using LinqToDB.Mapping;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts;
using Nop.Core;
using Nop.Data;
using Nop.Data.Migrations;
using Nop.Services.Plugins;

namespace NopHost;

/// <summary>The plug-in's database: connection options with the table names of its entities.</summary>
public class PluginDatabase
{
    public PluginDatabase(string connectionString)
    {
        ConnectionString = connectionString;
        var mappingSchema = new MappingSchema();
        var builder = new FluentMappingBuilder(mappingSchema);
        foreach (var type in Assembly.GetTypes().Where(type => type.IsSubclassOf(typeof(BaseEntity)) && !type.IsAbstract))
            typeof(PluginDatabase).GetMethod(nameof(Map), BindingFlags.NonPublic | BindingFlags.Static)!.MakeGenericMethod(type).Invoke(null, [builder]);
        builder.Build();
        Options = new DataOptions().UseSQLite(connectionString, SQLiteProvider.Microsoft).UseMappingSchema(mappingSchema);
    }

    public static Assembly Assembly => typeof(TestDataPlugin).Assembly;
    public string ConnectionString { get; }
    public DataOptions Options { get; }

    /// <summary>Table name from the plug-in's name compatibility; the Id key; enum properties are not columns.</summary>
    private static void Map<T>(FluentMappingBuilder builder) where T : BaseEntity
    {
        var entity = builder.Entity<T>().HasTableName(NameCompatibilityManager.GetTableName(typeof(T)));
        entity.Property(e => e.Id).IsPrimaryKey().IsIdentity();
        foreach (var property in typeof(T).GetProperties().Where(p => p.PropertyType.IsEnum))
        {
            var parameter = Expression.Parameter(typeof(T));
            entity.Ignore(Expression.Lambda<Func<T, object>>(Expression.Convert(Expression.Property(parameter, property), typeof(object)), parameter));
        }
    }

    /// <summary>Runs the plug-in's migrations up (install) or down (uninstall).</summary>
    public void Migrate(bool up)
    {
        using var services = new ServiceCollection()
            .AddFluentMigratorCore()
            .ConfigureRunner(runner => runner.AddSQLite().WithGlobalConnectionString(ConnectionString).ScanIn(Assembly).For.Migrations())
            .BuildServiceProvider(false);
        var migrationRunner = services.GetRequiredService<IMigrationRunner>();
        if (up)
            migrationRunner.MigrateUp();
        else
            migrationRunner.MigrateDown(0);
    }
}

/// <summary>Data access for one entity type, as SQL through linq2db.</summary>
public class Repository<TEntity>(PluginDatabase database) : IRepository<TEntity>, IDisposable where TEntity : BaseEntity
{
    private readonly DataConnection _db = new(database.Options);

    public IQueryable<TEntity> Table => _db.GetTable<TEntity>();

    public Task<TEntity> GetByIdAsync(int? id) => Table.FirstOrDefaultAsync(entity => entity.Id == id);

    /// <summary>
    /// Every method here ignores publishEvent, while nopCommerce's repository publishes the entity
    /// inserted, updated and deleted events when it is true.
    /// </summary>
    public async Task InsertAsync(TEntity entity, bool publishEvent = true) => entity.Id = await _db.InsertWithInt32IdentityAsync(entity);

    public Task UpdateAsync(TEntity entity, bool publishEvent = true) => _db.UpdateAsync(entity);

    public Task DeleteAsync(TEntity entity, bool publishEvent = true) => _db.DeleteAsync(entity);

    public Task<int> DeleteAsync(Expression<Func<TEntity, bool>> predicate, bool publishEvent = true) => Table.Where(predicate).DeleteAsync();

    public Task TruncateAsync(bool resetIdentity = false) => _db.GetTable<TEntity>().TruncateAsync(resetIdentity);

    public void Dispose() => _db.Dispose();
}

/// <summary>The plug-in as the host knows it: its plugin.json, its class, whether it is installed.</summary>
public class PluginManager : IPluginService
{
    private readonly PluginDatabase _database;

    public PluginManager(PluginDatabase database)
    {
        _database = database;
        var json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Plugins", "MelveVo.HandlerbundLegalTexts", "plugin.json"));
        Descriptor = JsonSerializer.Deserialize<PluginDescriptor>(json);
        PluginType = PluginDatabase.Assembly.GetTypes().Single(type => typeof(IPlugin).IsAssignableFrom(type) && !type.IsAbstract);
    }

    public PluginDescriptor Descriptor { get; }
    public Type PluginType { get; }

    public Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName, LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly)
        where TPlugin : class, IPlugin =>
        Task.FromResult(systemName == Descriptor.SystemName && (loadMode == LoadPluginsMode.All || Descriptor.Installed == (loadMode == LoadPluginsMode.InstalledOnly))
            ? Descriptor
            : null);

    /// <summary>The plug-in instance of the request, when it is installed.</summary>
    public IPlugin GetInstalledPlugin(IServiceProvider services) => Descriptor.Installed ? (IPlugin)services.GetRequiredService(PluginType) : null;

    public async Task InstallAsync(IServiceProvider services)
    {
        _database.Migrate(up: true);
        await ((IPlugin)services.GetRequiredService(PluginType)).InstallAsync();
        // Installed is held only in this object, so it is false again after a restart; nopCommerce
        // records its installed plug-ins in a file under App_Data.
        Descriptor.Installed = true;
    }

    public async Task UninstallAsync(IServiceProvider services)
    {
        await ((IPlugin)services.GetRequiredService(PluginType)).UninstallAsync();
        _database.Migrate(up: false);
        Descriptor.Installed = false;
    }
}
