// Stand-in for the maker's framework (GALREVAN.Framework.ElasticSearch): base of the services that use Elasticsearch.
using GALREVAN.Framework.ElasticSearch.Configs;
using Nest;

namespace GALREVAN.Framework.ElasticSearch;

public abstract class ElasticSearchServiceBase
{
    protected ElasticSearchServiceBase()
    {
    }

    protected ElasticSearchServiceBase(SearchServiceSettings searchServiceSettings)
    {
        SearchServiceSettings = searchServiceSettings;
        ESClient = BuildClient(searchServiceSettings.ElasticSearchSettings.First()).GetAwaiter().GetResult();
    }

    protected SearchServiceSettings SearchServiceSettings { get; } = new();

    protected ElasticClient ESClient { get; } = null!;

    protected string BuildIndexName(string applicationId)
    {
        var settings = SearchServiceSettings.ElasticSearchSettings;
        var setting = settings.FirstOrDefault(x => string.Equals(x.ApplicationId, applicationId, StringComparison.OrdinalIgnoreCase))
            ?? new ElasticSearchSettings { IndexName = settings.First().IndexName, ApplicationId = applicationId };
        return ElasticUtils.BuildIndexNameFromSetting(setting);
    }

    protected virtual async Task<ElasticClient> BuildClient(ElasticSearchSettings settings)
    {
        var client = ElasticUtils.BuildClient(settings);
        await ElasticUtils.TryConnectToES(client);
        return client;
    }

    protected virtual string BuildIndexName(ElasticSearchSettings settings)
    {
        return ElasticUtils.BuildIndexName(settings);
    }
}
