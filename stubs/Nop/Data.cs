// Stand-in for nopCommerce's Nop.Data assembly: only the types and members the plug-in uses,
// written from the plug-in's calls. Queries run as SQL through linq2db.
using System.Linq.Expressions;
using System.Reflection;
using FluentMigrator;
using FluentMigrator.Builders.Create.Table;
using LinqToDB.Async;
using Nop.Core;
using Nop.Data.Mapping;
using Nop.Data.Mapping.Builders;
using Nop.Data.Migrations;

namespace Nop.Data
{
    /// <summary>Data access for one entity type.</summary>
    public interface IRepository<TEntity> where TEntity : BaseEntity
    {
        IQueryable<TEntity> Table { get; }
        Task<TEntity> GetByIdAsync(int? id);
        Task InsertAsync(TEntity entity, bool publishEvent = true);
        Task UpdateAsync(TEntity entity, bool publishEvent = true);
        Task DeleteAsync(TEntity entity, bool publishEvent = true);
        Task<int> DeleteAsync(Expression<Func<TEntity, bool>> predicate, bool publishEvent = true);
        Task TruncateAsync(bool resetIdentity = false);
    }

    /// <summary>Runs a query as SQL.</summary>
    public static class QueryableExtensions
    {
        public static Task<List<T>> ToListAsync<T>(this IQueryable<T> source) => AsyncExtensions.ToListAsync(source);

        public static async Task<IPagedList<T>> ToPagedListAsync<T>(this IQueryable<T> source, int pageIndex, int pageSize)
        {
            pageIndex = Math.Max(pageIndex, 0);
            pageSize = Math.Max(pageSize, 1);
            var count = await AsyncExtensions.CountAsync(source);
            var items = await AsyncExtensions.ToListAsync(source.Skip(pageIndex * pageSize).Take(pageSize));
            return new PagedList<T>(items, pageIndex, pageSize, count);
        }
    }
}

namespace Nop.Data.Mapping
{
    /// <summary>Table and column names that differ from the type names.</summary>
    public interface INameCompatibility
    {
        Dictionary<Type, string> TableNames { get; }
        Dictionary<(Type, string), string> ColumnName { get; }
    }
}

namespace Nop.Data.Mapping.Builders
{
    /// <summary>Configures the columns of an entity's table.</summary>
    public abstract class NopEntityBuilder<TEntity> where TEntity : BaseEntity
    {
        public abstract void MapEntity(CreateTableExpressionBuilder table);
    }
}

namespace Nop.Data.Migrations
{
    /// <summary>Resolves table names through every <see cref="INameCompatibility"/> of the loaded assemblies.</summary>
    public static class NameCompatibilityManager
    {
        private static IEnumerable<INameCompatibility> All => AppDomain.CurrentDomain.GetAssemblies()
            .Where(assembly => !assembly.IsDynamic)
            .SelectMany(assembly => { try { return assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.OfType<Type>(); } })
            .Where(type => typeof(INameCompatibility).IsAssignableFrom(type) && type is { IsAbstract: false, IsInterface: false })
            .Select(type => (INameCompatibility)Activator.CreateInstance(type));

        public static string GetTableName(Type type) =>
            All.Select(names => names.TableNames.GetValueOrDefault(type)).FirstOrDefault(name => name != null) ?? type.Name;
    }

    public enum MigrationProcessType
    {
        NoMatter,
        Installation,
        Update
    }

    /// <summary>A migration whose version is taken from its date.</summary>
    public class NopMigrationAttribute : MigrationAttribute
    {
        /// <summary>
        /// The targetMigrationProcess argument is ignored in this stub, whereas nopCommerce keeps
        /// it on the attribute as TargetMigrationProcess.
        /// </summary>
        public NopMigrationAttribute(string dateTime, string description, MigrationProcessType targetMigrationProcess = MigrationProcessType.NoMatter)
            : base(DateTime.ParseExact(dateTime, "yyyy/MM/dd HH:mm:ss:fffffff", System.Globalization.CultureInfo.InvariantCulture).Ticks, description)
        {
        }
    }
}

namespace Nop.Data.Extensions
{
    public static class FluentMigratorExtensions
    {
        /// <summary>
        /// Creates the table of an entity when it does not exist: the Id key, the columns its
        /// <see cref="NopEntityBuilder{TEntity}"/> configures, then a column for every other property of a
        /// simple type (enum properties are not columns).
        /// </summary>
        public static void CreateTableIfNotExists<TEntity>(this MigrationBase migration) where TEntity : BaseEntity
        {
            var tableName = NameCompatibilityManager.GetTableName(typeof(TEntity));
            if (migration.Schema.Table(tableName).Exists())
                return;

            var table = (CreateTableExpressionBuilder)migration.Create.Table(tableName);
            table.WithColumn(nameof(BaseEntity.Id)).AsInt32().PrimaryKey().Identity();

            var builderType = typeof(TEntity).Assembly.GetTypes()
                .FirstOrDefault(type => typeof(NopEntityBuilder<TEntity>).IsAssignableFrom(type) && !type.IsAbstract);
            if (builderType != null)
                ((NopEntityBuilder<TEntity>)Activator.CreateInstance(builderType)).MapEntity(table);

            var mapped = table.Expression.Columns.Select(column => column.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
            foreach (var property in typeof(TEntity).GetProperties().Where(p => p.CanWrite && !mapped.Contains(p.Name)))
            {
                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                var nullable = type != property.PropertyType || type == typeof(string);
                if (type.IsEnum)
                    continue;

                var column = table.WithColumn(property.Name);
                ICreateTableColumnOptionOrWithColumnSyntax typed = type == typeof(int) ? column.AsInt32()
                    : type == typeof(bool) ? column.AsBoolean()
                    : type == typeof(DateTime) ? column.AsDateTime2()
                    : type == typeof(decimal) ? column.AsDecimal(18, 4)
                    : type == typeof(string) ? column.AsString(int.MaxValue)
                    : null;
                // A property type outside this list throws in this stub, whereas nopCommerce's
                // table builder skips properties whose type it has no mapping for.
                if (typed == null)
                    throw new NotSupportedException($"{typeof(TEntity).Name}.{property.Name}: {type.Name} columns");

                if (nullable)
                    typed.Nullable();
                else
                    typed.NotNullable();
            }
        }
    }
}
