/*
 * Checks index names from both client builders, the resolver's choice between an application's own
 * configuration section and the shared one, and the keywords parser's HTML stripping.
 */
using GALREVAN.Framework.ElasticSearch;
using GALREVAN.Framework.ElasticSearch.Configs;
using GALREVAN.SearchService.Business;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;

namespace GALREVAN.SearchService.Tests;

public class SettingsTests
{
    [Fact]
    public void ClientBuilders_BuildSharedAndPerObjectTypeIndexNames()
    {
        var settings = new ElasticSearchSettings { IndexName = "Search" };

        // The plain builder ignores the object type and lowercases IndexName; the other appends
        // "-" and the lowercased type, unless the type is empty.
        Assert.Equal("search", new ElasticClientBuilder().BuildIndexName(settings, "Article"));
        Assert.Equal("search-article", new ElasticClientBuilderWithObjectType().BuildIndexName(settings, "Article"));
        Assert.Equal("search", new ElasticClientBuilderWithObjectType().BuildIndexName(settings, ""));
    }

    [Fact]
    public void SettingResolver_TakesApplicationSectionElseDefault()
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ElasticSearchSettings:Url"] = "http://127.0.0.1:9200/",
            ["ElasticSearchSettings:IndexName"] = "shared",
            ["app1:Url"] = "http://127.0.0.1:9201/",
            ["app1:IndexName"] = "own",
        }).Build();
        var resolver = new ElasticSearchSettingResolver(configuration);

        // The app1 section replaces the whole setting, Url included, while app2 has no section and
        // gets the shared one.
        Assert.Equal("own", resolver.GetSetting("app1").IndexName);
        Assert.Equal("http://127.0.0.1:9201/", resolver.GetSetting("app1").Url);
        Assert.Equal("shared", resolver.GetSetting("app2").IndexName);
    }

    [Fact]
    public async Task KeywordsParser_StripsHtml()
    {
        var parser = new EsKeywordsParser(new ElasticSearchSettingResolver(new ConfigurationBuilder().Build()), NullLogger<EsKeywordsParser>.Instance);

        // Tags separate words, entities are decoded and whitespace collapses, so both paragraphs
        // join with one space.
        Assert.Equal("Fish & chips to go", await parser.ExtractKeywords("<p>Fish &amp; <b>chips</b></p><p>to go</p>"));
    }
}
