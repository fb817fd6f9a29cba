/*
 * Defines the plugin's database schema. The three entity builders set length and nullability for
 * the string columns of the document, history and log tables, and CreateTableIfNotExists in the
 * migration applies them when it builds each table. The migration then adds one index per table,
 * and Down removes the tables. Table names are looked up by entity type, so they follow the
 * plugin's name mapping.
 */
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using Nop.Data.Migrations;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Data;

/// <summary>
/// Represents an entity builder for the handlerbund document table
/// </summary>
public class HbDocumentBuilder : NopEntityBuilder<HbDocument>
{
    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // DocumentId is the only required column here and is part of the unique index created in
        // the migration; the other text columns may be null. Lengths come from the plugin's
        // defaults.
        table
            .WithColumn(nameof(HbDocument.DocumentId)).AsString(HandlerbundLegalTextsDefaults.MaxDocumentIdLength).NotNullable()
            .WithColumn(nameof(HbDocument.DocumentName)).AsString(HandlerbundLegalTextsDefaults.MaxDocumentNameLength).Nullable()
            .WithColumn(nameof(HbDocument.AvailableLanguages)).AsString(HandlerbundLegalTextsDefaults.MaxLanguagesLength).Nullable()
            .WithColumn(nameof(HbDocument.LastMessage)).AsString(HandlerbundLegalTextsDefaults.MaxMessageLength).Nullable();
    }
}

/// <summary>
/// Represents an entity builder for the handlerbund history table
/// </summary>
public class HbHistoryBuilder : NopEntityBuilder<HbHistory>
{
    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // Unlike in the document table, DocumentId may be null here. Both hash columns share one
        // fixed length.
        table
            .WithColumn(nameof(HbHistory.DocumentId)).AsString(HandlerbundLegalTextsDefaults.MaxDocumentIdLength).Nullable()
            .WithColumn(nameof(HbHistory.DocumentName)).AsString(HandlerbundLegalTextsDefaults.MaxDocumentNameLength).Nullable()
            .WithColumn(nameof(HbHistory.LanguageCode)).AsString(HandlerbundLegalTextsDefaults.MaxLanguageCodeLength).Nullable()
            .WithColumn(nameof(HbHistory.OldBodyHash)).AsString(HandlerbundLegalTextsDefaults.HashLength).Nullable()
            .WithColumn(nameof(HbHistory.NewBodyHash)).AsString(HandlerbundLegalTextsDefaults.HashLength).Nullable();
    }
}

/// <summary>
/// Represents an entity builder for the handlerbund import log table
/// </summary>
public class HbLogBuilder : NopEntityBuilder<HbLog>
{
    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // All listed log columns may be null; Details and the integer columns are not configured
        // here.
        table
            .WithColumn(nameof(HbLog.DocumentId)).AsString(HandlerbundLegalTextsDefaults.MaxDocumentIdLength).Nullable()
            .WithColumn(nameof(HbLog.DocumentName)).AsString(HandlerbundLegalTextsDefaults.MaxDocumentNameLength).Nullable()
            .WithColumn(nameof(HbLog.LanguageCode)).AsString(HandlerbundLegalTextsDefaults.MaxLanguageCodeLength).Nullable()
            .WithColumn(nameof(HbLog.Message)).AsString(HandlerbundLegalTextsDefaults.MaxMessageLength).Nullable();
    }
}

/// <summary>
/// Represents a migration file for the plugin schema
/// </summary>
[NopMigration("2026/11/14 16:31:08:2748651", "MelveVo.HandlerbundLegalTexts base schema", MigrationProcessType.NoMatter)]
public class SchemaMigration : Migration
{
    /// <summary>
    /// Index names are fixed so Up can test for each index by name before creating it.
    /// </summary>
    private const string DocumentStoreIndex = "IX_FNS_HBLT_Document_StoreId_DocumentId";
    private const string HistoryTopicIndex = "IX_FNS_HBLT_History_TopicId_LanguageId";
    private const string LogCreatedOnIndex = "IX_FNS_HBLT_Log_CreatedOnUtc";

    /// <summary>
    /// Resolved through NameCompatibilityManager on each access, so Up and Down use the same mapped
    /// names.
    /// </summary>
    private static string DocumentTable => NameCompatibilityManager.GetTableName(typeof(HbDocument));
    private static string HistoryTable => NameCompatibilityManager.GetTableName(typeof(HbHistory));
    private static string LogTable => NameCompatibilityManager.GetTableName(typeof(HbLog));

    /// <summary>
    /// Collect the UP migration expressions
    /// </summary>
    public override void Up()
    {
        // Tables must exist before the index checks below reference them; each call does nothing
        // when its table is already present.
        this.CreateTableIfNotExists<HbDocument>();
        this.CreateTableIfNotExists<HbHistory>();
        this.CreateTableIfNotExists<HbLog>();

        // Unique over StoreId and DocumentId, so a store holds a given document id only once and a
        // second row with the same pair fails in the database. The existence check lets Up run
        // again without error.
        if (!Schema.Table(DocumentTable).Index(DocumentStoreIndex).Exists())
            Create.Index(DocumentStoreIndex).OnTable(DocumentTable)
                .OnColumn(nameof(HbDocument.StoreId)).Ascending()
                .OnColumn(nameof(HbDocument.DocumentId)).Ascending()
                .WithOptions().Unique().WithOptions().NonClustered();

        // Not unique, since one topic and language pair can collect many archived versions.
        if (!Schema.Table(HistoryTable).Index(HistoryTopicIndex).Exists())
            Create.Index(HistoryTopicIndex).OnTable(HistoryTable)
                .OnColumn(nameof(HbHistory.TopicId)).Ascending()
                .OnColumn(nameof(HbHistory.LanguageId)).Ascending()
                .WithOptions().NonClustered();

        // Sorted by CreatedOnUtc descending, so the newest log entries come first in the index.
        if (!Schema.Table(LogTable).Index(LogCreatedOnIndex).Exists())
            Create.Index(LogCreatedOnIndex).OnTable(LogTable)
                .OnColumn(nameof(HbLog.CreatedOnUtc)).Descending()
                .WithOptions().NonClustered();
    }

    /// <summary>
    /// Collect the DOWN migration expressions
    /// </summary>
    public override void Down()
    {
        // Tables are dropped in reverse order of creation, and each is checked first so a partly
        // created schema can still be removed.
        if (Schema.Table(LogTable).Exists())
            Delete.Table(LogTable);

        if (Schema.Table(HistoryTable).Exists())
            Delete.Table(HistoryTable);

        if (Schema.Table(DocumentTable).Exists())
            Delete.Table(DocumentTable);
    }
}
