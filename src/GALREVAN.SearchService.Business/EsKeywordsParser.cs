/*
 * Extracts keywords by stripping HTML from text and builds Elasticsearch clients bound to a
 * separate analysis index. Building a client chains the base client setup, then an index existence
 * check on the name with the "-analysis" suffix.
 */
using Microsoft.Extensions.Logging;
using Nest;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.ElasticSearch;
using GALREVAN.Framework.ElasticSearch.Configs;

namespace GALREVAN.SearchService.Business;

public class EsKeywordsParser : ElasticSearchServiceBase, IKeywordsParser
{
    private readonly ILogger<EsKeywordsParser> _logger;
    private readonly IElasticSearchSettingResolver _searchSettingResolver;

    public EsKeywordsParser(IElasticSearchSettingResolver searchServiceSettingsResolver, ILogger<EsKeywordsParser> logger)
    {
        _searchSettingResolver = searchServiceSettingsResolver;
        _logger = logger;
    }

    public Task<string> ExtractKeywords(string input)
    {
        // The work is synchronous; the result is wrapped in an already completed task to fit the
        // async contract.
        return Task.FromResult(Utils.StripHTML(input));
    }

    protected override async Task<ElasticClient> BuildClient(ElasticSearchSettings settings)
    {
        var client = await base.BuildClient(settings);

        // This runs on every client build, after the base setup, so the index check always uses a
        // built client.
        await CreateIndexIfNeeded(client, settings);
        
        return client;
    }


    protected virtual async Task CreateIndexIfNeeded(ElasticClient client, ElasticSearchSettings settings)
    {
        var indexName = BuildIndexName(settings);

        var alreadyExistsResponse = await client.Indices.ExistsAsync(indexName);

        var exists = alreadyExistsResponse.Exists;
    }

    protected override string BuildIndexName(ElasticSearchSettings settings)
    {
        // A shared base name "products" becomes "products-analysis".
        return $"{ElasticUtils.BuildIndexName(settings)}-analysis";
    }
}
