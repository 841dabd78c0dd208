// Stand-in for the maker's framework (GALREVAN.Framework.ElasticSearch): client builder and settings resolver.
using GALREVAN.Framework.ElasticSearch.Configs;
using Nest;

namespace GALREVAN.Framework.ElasticSearch;

public interface IElasticClientBuilder
{
    string BuildIndexName(ElasticSearchSettings settings, string injectedName);
    Task<ElasticClient> BuildClient(ElasticSearchSettings settings);
}

public interface IElasticSearchSettingResolver
{
    ElasticSearchSettings GetSetting(string applicationId);
}
