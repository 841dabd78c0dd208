/*
 * Reads articles from standard input, one per line as title|description|content, and indexes them
 * under one fixed application id in the index named example at the URL given as the first
 * argument. It then runs a full-text search for the second argument, prints the total and the
 * titles, and asks for that application's documents to be deleted.
 */
using GALREVAN.Framework.ElasticSearch.Configs;
using GALREVAN.Framework.Entities.Interfaces;
using GALREVAN.SearchService.Business;
using GALREVAN.SearchService.Business.Implementation;
using GALREVAN.SearchService.Entities;

var url = args.Length > 0 ? args[0] : "http://127.0.0.1:9200/";
var text = args.Length > 1 ? args[1] : string.Empty;
// The settings, every article, the search and the delete all use this one id, so they all refer to
// the same documents.
var applicationId = Guid.Parse("6f1c2d3e-0000-4000-8000-000000000001");

var settings = new SearchServiceSettings
{
    ElasticSearchSettings = { new ElasticSearchSettings { Url = url, IndexName = "example", ApplicationId = applicationId.ToString() } },
};
var searchService = new ESSearchService(settings);
var converter = new DefaultSearchDocumentConverter<Article>(new DefaultSearchDocumentBuilder<Article>(), null);
var objectService = new DefaultSearchObjectService<Article>(searchService, converter);

var articles = new List<Article>();
string? line;
while ((line = Console.ReadLine()) != null)
{
    // Missing columns become null through ElementAtOrDefault. For example, the line "Intro" gives
    // Title "Intro" with null Description and Content.
    var parts = line.Split('|');
    articles.Add(new Article
    {
        ApplicationId = applicationId,
        Title = parts[0],
        Description = parts.ElementAtOrDefault(1),
        Content = parts.ElementAtOrDefault(2),
    });
}

var indexed = await objectService.IndexAsync(applicationId, articles);
Console.WriteLine($"Indexed {indexed.Count()} of {articles.Count} articles");

var result = await searchService.FilterAsync(new SearchDocumentQueryModel { ApplicationId = applicationId, FullTextSearch = text });
Console.WriteLine($"Found {result.TotalRecords} for \"{text}\":");
foreach (var hit in result.Content!)
{
    Console.WriteLine($"  {hit.Title}");
}

var deleted = await objectService.DeleteAllAsync(applicationId.ToString());
Console.WriteLine($"Deleted {deleted} documents");

public class Article : IIdEntity, IApplicationEntity, ITitleEntity, IDescriptionEntity, IContentEntity
{
    /// <summary>
    /// Each article gets a new random id when it is created, so identical input lines still get
    /// distinct ids.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid ApplicationId { get; set; }
    public string? Title { get; set; }
    public string? Description { get; set; }
    public string? Content { get; set; }
}
