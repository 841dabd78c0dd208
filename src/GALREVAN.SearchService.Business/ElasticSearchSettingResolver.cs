/*
 * Resolves Elasticsearch settings for an application, first looking them up by the application id
 * and otherwise falling back to the shared configuration section.
 */
using Microsoft.Extensions.Configuration;
using GALREVAN.Framework.Configuration;
using GALREVAN.Framework.ElasticSearch;
using GALREVAN.Framework.ElasticSearch.Configs;

namespace GALREVAN.SearchService.Business;

public class ElasticSearchSettingResolver : IElasticSearchSettingResolver
{
    private readonly IConfiguration _configuration;

    public ElasticSearchSettingResolver(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    public ElasticSearchSettings GetSetting(string applicationId)
    {
        var setting = _configuration.GetSetting<ElasticSearchSettings>(applicationId.ToString());

        if (setting is not null) return setting;

        // If the "ElasticSearchSettings" section is absent too, the binder yields null, and that
        // null is returned.
        setting = _configuration.GetSection("ElasticSearchSettings").Get<ElasticSearchSettings>();

        return setting;
    }
}
