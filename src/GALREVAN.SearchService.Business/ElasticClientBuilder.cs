/*
 * Builds Elasticsearch clients and index names from settings, running a connection attempt before
 * a client is handed back. The subclass keeps the same client logic but extends the
 * settings-derived index name with a lowercased suffix when one is given.
 */
using Nest;
using GALREVAN.Framework.ElasticSearch;
using GALREVAN.Framework.ElasticSearch.Configs;

namespace GALREVAN.SearchService.Business;

public class ElasticClientBuilder : IElasticClientBuilder
{
    /// <summary>
    /// build index name, for multi tenant use injectedName and for shared use defaultIndex
    /// </summary>
    public virtual string BuildIndexName(ElasticSearchSettings settings, string injectedName)
    {
        // The name comes from the settings alone; any per-caller suffix is added by the subclass
        // override.
        return ElasticUtils.BuildIndexName(settings);
    }

    public virtual async Task<ElasticClient> BuildClient(ElasticSearchSettings settings)
    {
        var esClient = ElasticUtils.BuildClient(settings);

        // The connection attempt runs before the client is returned, so callers get it only after
        // this completes.
        await ElasticUtils.TryConnectToES(esClient);

        return esClient;
    }
}

public class ElasticClientBuilderWithObjectType : ElasticClientBuilder, IElasticClientBuilder
{
    public override string BuildIndexName(ElasticSearchSettings settings, string injectedName)
    {
        var baseName = base.BuildIndexName(settings, injectedName);

        if (string.IsNullOrEmpty(injectedName)) return baseName;

        // The whole result is lowercased, base included: base "Products" with "Tenant1" gives
        // "products-tenant1".
        return ($"{baseName}-{injectedName}").ToLower();
    }
}
