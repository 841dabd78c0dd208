// Stand-in for the maker's framework (GALREVAN.Framework.ElasticSearch): clients, index names, keys, paging.
using System.Text.RegularExpressions;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.ElasticSearch.Configs;
using Nest;

namespace GALREVAN.Framework.ElasticSearch;

public static class ElasticUtils
{
    public static ElasticClient BuildClient(ElasticSearchSettings settings)
    {
        return new ElasticClient(new ConnectionSettings(new Uri(settings.Url)));
    }

    public static async Task<bool> TryConnectToES(ElasticClient client)
    {
        return (await client.PingAsync()).IsValid;
    }

    public static string BuildIndexName(ElasticSearchSettings settings)
    {
        return settings.IndexName.ToLowerInvariant();
    }

    public static string BuildIndexNameFromSetting(ElasticSearchSettings setting)
    {
        if (string.IsNullOrEmpty(setting.ApplicationId))
            return BuildIndexName(setting);
        return $"{BuildIndexName(setting)}-{setting.ApplicationId.ToLowerInvariant()}";
    }

    public static string BuildKey(string key)
    {
        return Regex.Replace(key.Trim(), @"[\s.]+", "_");
    }

    public static async Task<Pagination<T>> GetPagedAsync<T>(this ElasticClient client, SearchRequest<T> request, PaginationRequest model)
        where T : class
    {
        int page = model.CurrentPage ?? 1, pageSize = model.PageSize ?? 20;
        request.From = (page - 1) * pageSize;
        request.Size = pageSize;

        var response = await client.SearchAsync<T>(request);
        var total = response.IsValid ? response.Total : 0;
        return new Pagination<T>
        {
            CurrentPage = page,
            PageSize = pageSize,
            Content = response.Documents,
            NumberOfRecords = response.Documents.Count,
            TotalPages = (int)Math.Ceiling(total / (double)pageSize),
            TotalRecords = total,
        };
    }
}
