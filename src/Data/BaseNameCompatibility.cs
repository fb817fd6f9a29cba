/*
 * Maps the plugin's three entity types to fixed database table names and renames no columns.
 */
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Data;

/// <summary>
/// Name compatibility class for the plugin domain
/// </summary>
public class BaseNameCompatibility : INameCompatibility
{
    /// <summary>
    /// Expression-bodied, so each read builds a new dictionary; the schema migration looks table
    /// names up by entity type.
    /// </summary>
    public Dictionary<Type, string> TableNames => new()
    {
        { typeof(HbDocument), "MelveVo_HandlerbundLegalTexts_Document" },
        { typeof(HbHistory), "MelveVo_HandlerbundLegalTexts_History" },
        { typeof(HbLog), "MelveVo_HandlerbundLegalTexts_Log" }
    };

    public Dictionary<(Type, string), string> ColumnName => new();
}
