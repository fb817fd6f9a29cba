// Stand-in for nopCommerce's Nop.Core assembly: only the types and members the plug-in uses,
// written from the plug-in's calls. The host example (stubs/NopHost) implements the interfaces.
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Stores;

namespace Nop.Core
{
    /// <summary>Base class of every entity: the primary key.</summary>
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }

    /// <summary>String helpers.</summary>
    public static class CommonHelper
    {
        /// <summary>Cuts the text to at most maxLength characters; the postfix, when given, ends the cut text.</summary>
        public static string EnsureMaximumLength(string str, int maxLength, string postfix = null)
        {
            if (string.IsNullOrEmpty(str) || str.Length <= maxLength)
                return str;

            var length = postfix is null ? maxLength : Math.Max(0, maxLength - postfix.Length);
            return str[..length] + postfix;
        }
    }

    /// <summary>The store of the request and the admin's store scope.</summary>
    public interface IStoreContext
    {
        Task<Store> GetCurrentStoreAsync();
        Task<int> GetActiveStoreScopeConfigurationAsync();
    }

    /// <summary>The customer of the request.</summary>
    public interface IWorkContext
    {
        Task<Customer> GetCurrentCustomerAsync();
    }

    /// <summary>One page of a list, with the paging figures.</summary>
    public interface IPagedList<T> : IList<T>
    {
        int PageIndex { get; }
        int PageSize { get; }
        int TotalCount { get; }
        int TotalPages { get; }
    }

    /// <summary>One page of a list, with the paging figures.</summary>
    public class PagedList<T> : List<T>, IPagedList<T>
    {
        public PagedList(IEnumerable<T> items, int pageIndex, int pageSize, int totalCount)
            : base(items)
        {
            PageIndex = pageIndex;
            PageSize = Math.Max(pageSize, 1);
            TotalCount = totalCount;
            TotalPages = (TotalCount + PageSize - 1) / PageSize;
        }

        public int PageIndex { get; }
        public int PageSize { get; }
        public int TotalCount { get; }
        public int TotalPages { get; }
    }

    /// <summary>Async projection of a sequence.</summary>
    public static class AsyncEnumerableExtensions
    {
        public static async IAsyncEnumerable<TResult> SelectAwait<TSource, TResult>(this IEnumerable<TSource> source,
            Func<TSource, ValueTask<TResult>> selector)
        {
            foreach (var item in source)
                yield return await selector(item);
        }

    }
}

namespace Nop.Core.Configuration
{
    /// <summary>Marks a class whose properties are stored as settings.</summary>
    public interface ISettings
    {
    }
}

namespace Nop.Core.Caching
{
    /// <summary>A cache key.</summary>
    public class CacheKey
    {
        public CacheKey(string key) => Key = key;
        public string Key { get; }
    }

    /// <summary>The application's cache.</summary>
    public interface IStaticCacheManager
    {
        Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters);
    }
}

namespace Nop.Core.Events
{
    /// <summary>Published after an entity was deleted.</summary>
    public class EntityDeletedEvent<T> where T : BaseEntity
    {
        public EntityDeletedEvent(T entity) => Entity = entity;
        public T Entity { get; }
    }
}

namespace Nop.Core.Infrastructure
{
    /// <summary>File system access of the host.</summary>
    public interface INopFileProvider
    {
        string MapPath(string path);
        string GetFileName(string path);
    }

    /// <summary>A plug-in's service registration, run by the host at start.</summary>
    public interface INopStartup
    {
        void ConfigureServices(IServiceCollection services, Microsoft.Extensions.Configuration.IConfiguration configuration);
        void Configure(Microsoft.AspNetCore.Builder.IApplicationBuilder application);
        int Order { get; }
    }

    /// <summary>The host's service locator.</summary>
    public class EngineContext
    {
        /// <summary>Gets the engine; the host sets <see cref="ServiceProvider"/> at start.</summary>
        public static EngineContext Current { get; } = new();

        /// <summary>Root services, used when no request is running.</summary>
        public IServiceProvider ServiceProvider { get; set; }

        /// <summary>Services of the running request, when there is one.</summary>
        public Func<IServiceProvider> RequestServices { get; set; }

        public T Resolve<T>() where T : class => (RequestServices?.Invoke() ?? ServiceProvider).GetRequiredService<T>();
    }
}

namespace Nop.Core.Domain.Customers
{
    public class Customer : BaseEntity
    {
    }
}

namespace Nop.Core.Domain.Stores
{
    public class Store : BaseEntity
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }

    /// <summary>An entity that can be limited to stores.</summary>
    public interface IStoreMappingSupported
    {
        bool LimitedToStores { get; set; }
    }
}

namespace Nop.Core.Domain.Localization
{
    public class Language : BaseEntity
    {
        public string Name { get; set; }
        public string UniqueSeoCode { get; set; }
        public bool Published { get; set; }
    }

    /// <summary>An entity with localized values.</summary>
    public interface ILocalizedEntity
    {
    }
}

namespace Nop.Core.Domain.Seo
{
    /// <summary>An entity with a URL slug.</summary>
    public interface ISlugSupported
    {
    }
}

namespace Nop.Core.Domain.Topics
{
    public class Topic : BaseEntity, Localization.ILocalizedEntity, Seo.ISlugSupported, IStoreMappingSupported
    {
        public string SystemName { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public bool Published { get; set; }
        public bool IncludeInSitemap { get; set; }
        public bool AccessibleWhenStoreClosed { get; set; }
        public int DisplayOrder { get; set; }
        public int TopicTemplateId { get; set; }
        public bool LimitedToStores { get; set; }
    }

    public class TopicTemplate : BaseEntity
    {
        public string Name { get; set; }
    }
}

namespace Nop.Core.Domain.ScheduleTasks
{
    public class ScheduleTask : BaseEntity
    {
        public string Name { get; set; }
        public int Seconds { get; set; }
        public string Type { get; set; }
        public bool Enabled { get; set; }
        public bool StopOnError { get; set; }
        public DateTime? LastSuccessUtc { get; set; }
    }
}

namespace Nop.Core.Domain.Directory
{
    /// <summary>The plug-in imports this namespace but uses none of its types; this one keeps the namespace in being.</summary>
    public class Currency : BaseEntity
    {
    }
}
