using System.Net;
using System.Net.Sockets;
using ElasticsearchStandIn;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.ElasticSearch.Configs;
using GALREVAN.SearchService.Business;
using GALREVAN.SearchService.Business.Implementation;
using GALREVAN.SearchService.Entities;
using Microsoft.Extensions.Logging.Abstractions;

namespace GALREVAN.SearchService.Tests;

public sealed class StandInFixture : IDisposable
{
    private readonly ElasticsearchServer _server;

    public StandInFixture()
    {
        var port = FreePort();
        _server = new ElasticsearchServer(port);
        _server.Start();
        Setting = new ElasticSearchSettings { Url = $"http://127.0.0.1:{port}/", IndexName = "Search" };
        // The collection initializer adds Setting to the list the property already creates, making
        // it the service's only setting.
        SearchService = new ESSearchService(new SearchServiceSettings { ElasticSearchSettings = { Setting } });
    }

    public static int FreePort()
    {
        // Port 0 lets the OS assign a free loopback port, which is read and released for the
        // server to bind.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    public ElasticSearchSettings Setting { get; }

    public ESSearchService SearchService { get; }

    public void Dispose() => _server.Dispose();
}

public class ElasticsearchJobTests : IClassFixture<StandInFixture>
{
    private readonly StandInFixture _fixture;
    private readonly DefaultSearchDocumentConverter<Article> _converter = new(new DefaultSearchDocumentBuilder<Article>(), null);

    public ElasticsearchJobTests(StandInFixture fixture)
    {
        _fixture = fixture;
    }

    private DefaultSearchObjectService<Article> ObjectService() => new(_fixture.SearchService, _converter);

    private Task<Pagination<SearchDocument>> Filter(Guid app, string? type = null, string? text = null, int page = 1, int size = 10)
    {
        return _fixture.SearchService.FilterAsync(new SearchDocumentQueryModel
        {
            ApplicationId = app, ObjectType = type, FullTextSearch = text, CurrentPage = page, PageSize = size,
        });
    }

    /// <summary>
    /// Titles are sorted so the assertions do not depend on hit order.
    /// </summary>
    private static IEnumerable<string?> Titles(Pagination<SearchDocument> page) => page.Content!.Select(x => x.Title).Order();

    [Fact]
    public async Task IndexAndFilter_ByApplicationTypeTextAndPage()
    {
        Guid app = Guid.NewGuid(), other = Guid.NewGuid();
        var service = ObjectService();

        await service.IndexAsync(app, new Article { ApplicationId = app, Type = "news", Name = "Lucene internals", Description = "segments and scoring" });
        var ids = await service.IndexAsync(app, new[]
        {
            new Article { ApplicationId = app, Type = "news", Name = "Cooking pasta", Description = "water and salt" },
            new Article { ApplicationId = app, Type = "blog", Name = "Search tips", Description = "better scoring" },
            new Article { ApplicationId = app },
        });
        // Same text in another application, which must stay out of every filter on app.
        await service.IndexAsync(other, new Article { ApplicationId = other, Type = "news", Name = "Scoring elsewhere" });

        // Three articles go in but only two ids come back: the last has no text, so no document is
        // made for it.
        Assert.Equal(2, ids.Count());
        // "Scoring" matches both lowercase descriptions, so the text search ignores case.
        Assert.Equal(new[] { "Lucene internals", "Search tips" }, Titles(await Filter(app, text: "Scoring")));
        Assert.Equal(new[] { "Cooking pasta", "Lucene internals" }, Titles(await Filter(app, type: "news")));
        // Type and text filters combine: only "Lucene internals" is both news and about scoring.
        Assert.Equal(new[] { "Lucene internals" }, Titles(await Filter(app, "news", "scoring")));
        // The app holds three indexed articles; at two per page, page 2 starts at the third and
        // holds one, and TotalPages is ceil(3 / 2) = 2.
        var page = await Filter(app, page: 2, size: 2);
        Assert.Equal(3, page.TotalRecords);
        Assert.Equal(2, page.TotalPages);
        Assert.Single(page.Content!);
        // An application with nothing indexed gives zero records, not an error.
        Assert.Equal(0, (await Filter(Guid.NewGuid())).TotalRecords);
    }

    [Fact]
    public async Task Delete_OneManyAndAll()
    {
        Guid app = Guid.NewGuid(), other = Guid.NewGuid();
        var service = ObjectService();
        var articles = Enumerable.Range(1, 4).Select(i => new Article { ApplicationId = app, Name = $"Article {i}" }).ToList();
        await service.IndexAsync(app, articles);
        await service.IndexAsync(other, new Article { ApplicationId = other, Name = "Kept" });

        Assert.Equal(articles[0].Id.ToString(), await service.DeleteAsync(app, articles[0].Id));
        Assert.Equal(new[] { "Article 2", "Article 3", "Article 4" }, Titles(await Filter(app)));

        // The random third id matches nothing and is left out of the result, which lists only the
        // ids that were removed.
        var deleted = await service.DeleteManyAsync(app.ToString(), new[] { articles[1].Id.ToString(), articles[2].Id.ToString(), Guid.NewGuid().ToString() });
        Assert.Equal(new[] { articles[1].Id.ToString(), articles[2].Id.ToString() }, deleted);
        Assert.Equal(new[] { "Article 4" }, Titles(await Filter(app)));

        // Only Article 4 is left, so DeleteAllAsync counts one, and the other application's
        // article survives.
        Assert.Equal(1, await service.DeleteAllAsync(app.ToString()));
        Assert.Equal(0, (await Filter(app)).TotalRecords);
        Assert.Equal(1, (await Filter(other)).TotalRecords);
    }

    [Fact]
    public async Task IndexAndDelete_WhenTheClusterFails_ReportNothingDone()
    {
        var app = Guid.NewGuid();
        // Nothing listens on a freshly freed port, so every call to this cluster fails.
        var down = new ElasticSearchSettings { Url = $"http://127.0.0.1:{StandInFixture.FreePort()}/", IndexName = "Search" };
        var service = new DefaultSearchObjectService<Article>(new ESSearchService(new SearchServiceSettings { ElasticSearchSettings = { down } }), _converter);

        // Failures come back as an empty id list and a null id rather than as exceptions.
        Assert.Empty(await service.IndexAsync(app, new[] { new Article { ApplicationId = app, Name = "Lost" } }));
        Assert.Null(await service.DeleteAsync(app, Guid.NewGuid()));
    }

    [Fact]
    public async Task ObjectIndexer_IndexesWhatTheGetterFinds()
    {
        var app = Guid.NewGuid();
        var getter = new ArticleGetter();
        var article = new Article { ApplicationId = app, Name = "Found by getter" };
        getter.Articles.Add(article);
        var indexer = new DefaultObjectIndexer<Article>(getter, _converter, _fixture.SearchService, NullLogger<DefaultObjectIndexer<Article>>.Instance);

        await indexer.Index(app.ToString(), article.Id.ToString());
        // An id the getter cannot find is expected to index nothing, leaving only the first
        // article.
        await indexer.Index(app.ToString(), Guid.NewGuid().ToString());

        var hit = Assert.Single((await Filter(app)).Content!);
        Assert.Equal(article.Id.ToString(), hit.Id);
        Assert.Equal("Found by getter", hit.Title);
    }

    [Fact]
    public async Task ClientBuilder_BuildsClientThatReachesServer()
    {
        var client = await new ElasticClientBuilder().BuildClient(_fixture.Setting);

        Assert.True((await client.PingAsync()).IsValid);
    }
}
