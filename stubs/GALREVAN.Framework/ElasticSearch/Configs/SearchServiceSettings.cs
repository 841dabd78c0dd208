// Stand-in for the maker's framework (GALREVAN.Framework.ElasticSearch.Configs): the Elasticsearch settings.
namespace GALREVAN.Framework.ElasticSearch.Configs;

public class ElasticSearchSettings
{
    public string Url { get; set; } = string.Empty;
    public string IndexName { get; set; } = string.Empty;
    public string? ApplicationId { get; set; }
}

public class SearchServiceSettings
{
    public List<ElasticSearchSettings> ElasticSearchSettings { get; set; } = new();
}
