// Stand-in for nopCommerce's own services: the host's data (stores, languages, topics, settings, locale
// resources, localized values, URL records, schedule tasks, generic attributes) lives in memory, seeded at
// start. Written from the plug-in's calls.
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Topics;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Services.Topics;

namespace NopHost;

/// <summary>The host's data, seeded at start.</summary>
public class HostData
{
    public List<Store> Stores { get; } =
    [
        new() { Id = 1, Name = "Demo store", Url = "http://127.0.0.1:5080/" },
        new() { Id = 2, Name = "Second store", Url = "http://127.0.0.1:5080/?store=2" }
    ];

    public List<Language> Languages { get; } =
    [
        new() { Id = 1, Name = "Deutsch", UniqueSeoCode = "de", Published = true },
        new() { Id = 2, Name = "English", UniqueSeoCode = "en", Published = true }
    ];

    public List<TopicTemplate> TopicTemplates { get; } = [new() { Id = 1, Name = "Default template" }];

    public List<Topic> Topics { get; } =
    [
        new() { Id = 1, SystemName = "AboutUs", Title = "About us", Body = "<p>About our shop.</p>", Published = true, TopicTemplateId = 1 },
        new() { Id = 2, SystemName = "hb_ds", Title = "Datenschutz", Body = "<p>Alter Datenschutztext.</p>", Published = true, TopicTemplateId = 1 },
        new() { Id = 3, SystemName = "ShippingInfo", Title = "Shipping", Body = "<p>Shipping information.</p>", Published = true, TopicTemplateId = 1 }
    ];

    public List<(string EntityName, int EntityId, int StoreId)> StoreMappings { get; } = [];
    public List<ScheduleTask> ScheduleTasks { get; } = [];
    public ConcurrentDictionary<(string Key, int StoreId), string> Settings { get; } = new();
    public ConcurrentDictionary<string, string> Resources { get; } = new();
    public ConcurrentDictionary<(int LanguageId, int EntityId, string Group, string Key), string> LocalizedValues { get; } = new();
    public ConcurrentDictionary<string, (string EntityName, int EntityId, int LanguageId)> Slugs { get; } = new()
    {
        ["about-us"] = ("Topic", 1, 0),
        ["datenschutz"] = ("Topic", 2, 0),
        ["shipping"] = ("Topic", 3, 0)
    };
    public ConcurrentDictionary<(string EntityName, int EntityId, string Key, int StoreId), string> Attributes { get; } = new();
    public List<(bool Success, string Message)> Notifications { get; } = [];
    public Customer Admin { get; } = new() { Id = 1 };
    private int _nextId = 100;

    public int NewId() => Interlocked.Increment(ref _nextId);

    /// <summary>Stores a value as invariant text.</summary>
    public static string ToText(object value) => value switch
    {
        null => null,
        DateTime date => date.ToString("O", CultureInfo.InvariantCulture),
        _ => TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value)
    };

    /// <summary>Reads a value stored as invariant text.</summary>
    public static object FromText(string text, Type type)
    {
        if (text is null)
            return type.IsValueType ? Activator.CreateInstance(type) : null;

        var underlying = Nullable.GetUnderlyingType(type) ?? type;
        if (underlying == typeof(DateTime))
            return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);

        return TypeDescriptor.GetConverter(underlying).ConvertFromInvariantString(text);
    }
}

/// <summary>Settings stored per store; store 0 holds the values for all stores.</summary>
public class SettingService(HostData data) : ISettingService
{
    private static string Key<T>(PropertyInfo property) => $"{typeof(T).Name}.{property.Name}".ToLowerInvariant();

    private static PropertyInfo Property<T, TProp>(Expression<Func<T, TProp>> keySelector) =>
        (PropertyInfo)((MemberExpression)keySelector.Body).Member;

    private static IEnumerable<PropertyInfo> Properties<T>() => typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite);

    private void Set(string key, int storeId, object value) => data.Settings[(key, storeId)] = HostData.ToText(value) ?? string.Empty;

    public Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new()
    {
        var settings = new T();
        foreach (var property in Properties<T>())
        {
            if (data.Settings.TryGetValue((Key<T>(property), storeId), out var text) || data.Settings.TryGetValue((Key<T>(property), 0), out text))
                property.SetValue(settings, property.PropertyType == typeof(string) ? text : text == string.Empty ? HostData.FromText(null, property.PropertyType) : HostData.FromText(text, property.PropertyType));
        }

        return Task.FromResult(settings);
    }

    public Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
    {
        foreach (var property in Properties<T>())
            Set(Key<T>(property), storeId, property.GetValue(settings));
        return Task.CompletedTask;
    }

    public Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new()
    {
        var property = Property(keySelector);
        Set(Key<T>(property), storeId, property.GetValue(settings));
        return Task.CompletedTask;
    }

    public async Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new()
    {
        if (overrideForStore || storeId == 0)
            await SaveSettingAsync(settings, keySelector, storeId);
        else
            data.Settings.TryRemove((Key<T>(Property(keySelector)), storeId), out _);
    }

    public Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new() =>
        Task.FromResult(data.Settings.ContainsKey((Key<T>(Property(keySelector)), storeId)));

    public Task DeleteSettingAsync<T>() where T : ISettings, new()
    {
        var prefix = typeof(T).Name.ToLowerInvariant() + ".";
        foreach (var key in data.Settings.Keys.Where(key => key.Key.StartsWith(prefix)))
            data.Settings.TryRemove(key, out _);
        return Task.CompletedTask;
    }

    public Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default, int storeId = 0, bool loadSharedValueIfNotFound = false)
    {
        key = key.ToLowerInvariant();
        return Task.FromResult(data.Settings.TryGetValue((key, storeId), out var text) || (loadSharedValueIfNotFound && data.Settings.TryGetValue((key, 0), out text))
            ? (T)HostData.FromText(text, typeof(T))
            : defaultValue);
    }

    public Task SetSettingAsync<T>(string key, T value, int storeId = 0, bool clearCache = true)
    {
        Set(key.ToLowerInvariant(), storeId, value);
        return Task.CompletedTask;
    }

    public Task ClearCacheAsync() => Task.CompletedTask;
}

/// <summary>Locale resources (one set for all languages), localized enum names and localized entity values.</summary>
public class LocalizationService(HostData data) : ILocalizationService, ILocalizedEntityService, ILanguageService
{
    public Task<string> GetResourceAsync(string resourceKey) =>
        Task.FromResult(data.Resources.TryGetValue(resourceKey.ToLowerInvariant(), out var value) ? value : resourceKey);

    public async Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue) where TEnum : struct
    {
        var key = $"Enums.{typeof(TEnum).FullName}.{enumValue}";
        var text = await GetResourceAsync(key);
        return text == key ? enumValue.ToString() : text;
    }

    /// <summary>
    /// languageId is ignored and every language shares one resource set, whereas nopCommerce writes
    /// to the given language, or to all languages when it is null.
    /// </summary>
    public Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null)
    {
        foreach (var (key, value) in resources)
            data.Resources[key.ToLowerInvariant()] = value;
        return Task.CompletedTask;
    }

    public Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId = null)
    {
        foreach (var key in data.Resources.Keys.Where(key => key.StartsWith(resourceNamePrefix.ToLowerInvariant())))
            data.Resources.TryRemove(key, out _);
        return Task.CompletedTask;
    }

    public Task<string> GetLocalizedValueAsync(int languageId, int entityId, string localeKeyGroup, string localeKey) =>
        Task.FromResult(data.LocalizedValues.GetValueOrDefault((languageId, entityId, localeKeyGroup, localeKey)) ?? string.Empty);

    public Task SaveLocalizedValueAsync<T>(T entity, Expression<Func<T, string>> keySelector, string localeValue, int languageId) where T : BaseEntity, ILocalizedEntity
    {
        data.LocalizedValues[(languageId, entity.Id, typeof(T).Name, ((MemberExpression)keySelector.Body).Member.Name)] = localeValue;
        return Task.CompletedTask;
    }

    /// <summary>
    /// storeId is ignored, unlike nopCommerce, which leaves out languages not mapped to that store.
    /// </summary>
    public Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0) =>
        Task.FromResult<IList<Language>>(data.Languages.Where(language => showHidden || language.Published).ToList());

    public Task<Language> GetLanguageByIdAsync(int languageId) => Task.FromResult(data.Languages.FirstOrDefault(language => language.Id == languageId));
}

/// <summary>Stores, the admin's store scope (cookie) and the current customer.</summary>
public class StoreContext(HostData data, IHttpContextAccessor httpContextAccessor) : IStoreContext, IStoreService, IStoreMappingService, IWorkContext
{
    public const string ScopeCookie = "nophost.storescope";

    /// <summary>
    /// The store is chosen by the "store" query value and falls back to the first store, whereas
    /// nopCommerce picks the store by the request's host.
    /// </summary>
    public Task<Store> GetCurrentStoreAsync()
    {
        var requested = httpContextAccessor.HttpContext?.Request.Query["store"].ToString();
        return Task.FromResult(data.Stores.FirstOrDefault(store => store.Id.ToString() == requested) ?? data.Stores[0]);
    }

    /// <summary>
    /// The scope is read from a cookie here, whereas nopCommerce keeps it as a generic attribute of
    /// the current customer.
    /// </summary>
    public Task<int> GetActiveStoreScopeConfigurationAsync()
    {
        var cookie = httpContextAccessor.HttpContext?.Request.Cookies[ScopeCookie];
        return Task.FromResult(int.TryParse(cookie, out var storeId) && data.Stores.Any(store => store.Id == storeId) ? storeId : 0);
    }

    public Task<IList<Store>> GetAllStoresAsync() => Task.FromResult<IList<Store>>(data.Stores.ToList());

    public Task InsertStoreMappingAsync<T>(T entity, int storeId) where T : BaseEntity, IStoreMappingSupported
    {
        lock (data.StoreMappings)
            data.StoreMappings.Add((typeof(T).Name, entity.Id, storeId));
        return Task.CompletedTask;
    }

    public Task<Customer> GetCurrentCustomerAsync() => Task.FromResult(data.Admin);
}

/// <summary>Topics, topic templates and their URL records; deleting a topic publishes its event.</summary>
public class TopicService(HostData data, IEventPublisher eventPublisher) : ITopicService, ITopicTemplateService, IUrlRecordService
{
    /// <summary>
    /// ignoreAcl and onlyIncludedInTopMenu are ignored here, whereas nopCommerce filters on them.
    /// </summary>
    public Task<IList<Topic>> GetAllTopicsAsync(int storeId, bool ignoreAcl = false, bool showHidden = false, bool onlyIncludedInTopMenu = false)
    {
        lock (data.Topics)
            return Task.FromResult<IList<Topic>>(data.Topics
                .Where(topic => (showHidden || topic.Published) && (storeId == 0 || !topic.LimitedToStores
                    || data.StoreMappings.Contains((nameof(Topic), topic.Id, storeId))))
                .OrderBy(topic => topic.DisplayOrder).ThenBy(topic => topic.SystemName).ToList());
    }

    public Task<Topic> GetTopicByIdAsync(int topicId)
    {
        lock (data.Topics)
            return Task.FromResult(data.Topics.FirstOrDefault(topic => topic.Id == topicId));
    }

    public Task InsertTopicAsync(Topic topic)
    {
        topic.Id = data.NewId();
        lock (data.Topics)
            data.Topics.Add(topic);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Does nothing, unlike nopCommerce, which saves the topic to its database.
    /// </summary>
    public Task UpdateTopicAsync(Topic topic) => Task.CompletedTask;

    public async Task DeleteTopicAsync(Topic topic)
    {
        lock (data.Topics)
            data.Topics.Remove(topic);
        await eventPublisher.PublishAsync(new EntityDeletedEvent<Topic>(topic));
    }

    public Task<IList<TopicTemplate>> GetAllTopicTemplatesAsync() => Task.FromResult<IList<TopicTemplate>>(data.TopicTemplates.ToList());

    public Task<string> ValidateSeNameAsync<T>(T entity, string seName, string name, bool ensureNotEmpty) where T : BaseEntity, ISlugSupported
    {
        var slug = Regex.Replace((string.IsNullOrWhiteSpace(seName) ? name : seName)?.ToLowerInvariant() ?? string.Empty, "[^a-z0-9]+", "-").Trim('-');
        if (slug.Length == 0 && ensureNotEmpty)
            slug = entity.Id.ToString();

        var unique = slug;
        for (var i = 2; data.Slugs.TryGetValue(unique, out var owner) && owner != (typeof(T).Name, entity.Id, 0); i++)
            unique = $"{slug}-{i}";

        return Task.FromResult(unique);
    }

    public Task SaveSlugAsync<T>(T entity, string slug, int languageId) where T : BaseEntity, ISlugSupported
    {
        data.Slugs[slug] = (typeof(T).Name, entity.Id, languageId);
        return Task.CompletedTask;
    }
}

/// <summary>Schedule tasks, generic attributes, notifications, date and time, permissions, cache, files, log.</summary>
public class MiscServices(HostData data, IWebHostEnvironment environment, ILogger<MiscServices> logger) : IScheduleTaskService, IGenericAttributeService,
    INotificationService, IDateTimeHelper, IPermissionService, IStaticCacheManager, INopFileProvider, Nop.Services.Logging.ILogger
{
    public Task<ScheduleTask> GetTaskByTypeAsync(string type)
    {
        lock (data.ScheduleTasks)
            return Task.FromResult(data.ScheduleTasks.FirstOrDefault(task => task.Type == type));
    }

    public Task<IList<ScheduleTask>> GetAllTasksAsync(bool showHidden = false)
    {
        lock (data.ScheduleTasks)
            return Task.FromResult<IList<ScheduleTask>>(data.ScheduleTasks.ToList());
    }

    public Task InsertTaskAsync(ScheduleTask task)
    {
        task.Id = data.NewId();
        lock (data.ScheduleTasks)
            data.ScheduleTasks.Add(task);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Does nothing, unlike nopCommerce, which saves the task to its database.
    /// </summary>
    public Task UpdateTaskAsync(ScheduleTask task) => Task.CompletedTask;

    public Task DeleteTaskAsync(ScheduleTask task)
    {
        lock (data.ScheduleTasks)
            data.ScheduleTasks.Remove(task);
        return Task.CompletedTask;
    }

    public Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key, int storeId = 0, TPropType defaultValue = default) =>
        Task.FromResult(data.Attributes.TryGetValue((entity.GetType().Name, entity.Id, key, storeId), out var text)
            ? (TPropType)HostData.FromText(text, typeof(TPropType))
            : defaultValue);

    public Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0)
    {
        data.Attributes[(entity.GetType().Name, entity.Id, key, storeId)] = HostData.ToText(value);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Notifications go into one list that all requests share, not into the request's TempData as
    /// in nopCommerce.
    /// </summary>
    public void SuccessNotification(string message)
    {
        lock (data.Notifications)
            data.Notifications.Add((true, message));
    }

    public void ErrorNotification(string message)
    {
        lock (data.Notifications)
            data.Notifications.Add((false, message));
    }

    public async Task ErrorNotificationAsync(Exception exception, bool logException = true)
    {
        if (logException)
            await ErrorAsync(exception.Message, exception);
        ErrorNotification(exception.Message);
    }

    /// <summary>Takes the notifications to show on the next page.</summary>
    public IList<(bool Success, string Message)> TakeNotifications()
    {
        lock (data.Notifications)
        {
            var notifications = data.Notifications.ToList();
            data.Notifications.Clear();
            return notifications;
        }
    }

    /// <summary>
    /// Always UTC here, whereas nopCommerce uses the customer's time zone or the default one.
    /// </summary>
    public Task<TimeZoneInfo> GetCurrentTimeZoneAsync() => Task.FromResult(TimeZoneInfo.Utc);

    public DateTime ConvertToUtcTime(DateTime dt, TimeZoneInfo sourceTimeZone) =>
        TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(dt, DateTimeKind.Unspecified), sourceTimeZone);

    /// <summary>
    /// sourceDateTimeKind is ignored and dt is always treated as UTC, unlike nopCommerce, which
    /// first converts local times to UTC.
    /// </summary>
    public async Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind) =>
        TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(dt, DateTimeKind.Utc), await GetCurrentTimeZoneAsync());

    /// <summary>
    /// Grants every permission, unlike nopCommerce, which checks the current customer's roles.
    /// </summary>
    public Task<bool> AuthorizeAsync(string permissionSystemName) => Task.FromResult(true);

    /// <summary>
    /// Removes nothing, because this stub has no cache.
    /// </summary>
    public Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters) => Task.CompletedTask;

    public string MapPath(string path) => Path.Combine(environment.ContentRootPath, path.TrimStart('~', '/'));

    public string GetFileName(string path) => Path.GetFileName(path);

    /// <summary>
    /// Writes to the ASP.NET Core logger and ignores customer, whereas nopCommerce stores a log
    /// record.
    /// </summary>
    public Task ErrorAsync(string message, Exception exception = null, Customer customer = null)
    {
        logger.LogError(exception, "{Message}", message);
        return Task.CompletedTask;
    }
}

/// <summary>Calls every consumer of the event that the plug-in registered.</summary>
public class EventPublisher(IServiceProvider serviceProvider) : IEventPublisher
{
    /// <summary>
    /// An exception from one consumer stops the loop here, whereas nopCommerce logs it and moves on
    /// to the next consumer.
    /// </summary>
    public async Task PublishAsync<TEvent>(TEvent @event)
    {
        foreach (var consumer in serviceProvider.GetServices<IConsumer<TEvent>>())
            await consumer.HandleEventAsync(@event);
    }
}
