using System.Threading.Tasks;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Models;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Factories;

/// <summary>
/// Exposes methods for preparing plugin models
/// </summary>
public interface IHandlerbundModelFactory
{
    /// <summary>Prepare the plugin configuration model</summary>
    Task<ConfigurationModel> PrepareConfigurationModelAsync(int storeScope);

    /// <summary>Prepare the log search model</summary>
    Task PrepareLogSearchModelAsync(HbLogSearchModel searchModel);

    /// <summary>Prepare the log grid</summary>
    Task<HbLogListModel> PrepareLogListModelAsync(HbLogSearchModel searchModel);

    /// <summary>Prepare a single log row</summary>
    Task<HbLogModel> PrepareLogModelAsync(HbLog logItem);

    /// <summary>Prepare the history search model</summary>
    Task PrepareHistorySearchModelAsync(HbHistorySearchModel searchModel);

    /// <summary>Prepare the history grid</summary>
    Task<HbHistoryListModel> PrepareHistoryListModelAsync(HbHistorySearchModel searchModel);

    /// <summary>Prepare a single history row</summary>
    Task<HbHistoryModel> PrepareHistoryModelAsync(HbHistory history, bool withBody);

    /// <summary>Prepare the topic info model</summary>
    Task<TopicInfoModel> PrepareTopicInfoModelAsync(int topicId);
}
