/*
 * Checks the Lucene GetPagedAsync extension on IndexSearcher: three documents go into an in-memory
 * index, a term query on ObjectType pages them two at a time, and hits come back as SearchDocument
 * objects, list and dictionary fields included.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SearchService.Business.Core;
using GALREVAN.SearchService.Entities;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;

namespace GALREVAN.SearchService.Tests;

public class LuceneSearchExtensionTests
{
    [Fact]
    public async Task GetPagedAsync_PagesSearchDocuments()
    {
        using var directory = new RAMDirectory();
        // Disposing the writer at the end of this block commits the documents before the reader
        // opens.
        using (var writer = new IndexWriter(directory, new IndexWriterConfig(LuceneVersion.LUCENE_48, null)))
        {
            for (var i = 1; i <= 3; i++)
            {
                writer.AddDocument(new Document
                {
                    new StringField("Id", $"id{i}", Field.Store.YES),
                    new StringField("ObjectType", "Article", Field.Store.YES),
                    new StringField("Title", $"Title {i}", Field.Store.YES),
                    new StringField("ParentIds", "p1", Field.Store.YES),
                    new StringField("AdditionProperties", $"{{\"Code\":\"C{i}\"}}", Field.Store.YES),
                });
            }
        }
        using var reader = DirectoryReader.Open(directory);
        var searcher = new IndexSearcher(reader);
        var query = new TermQuery(new Term("ObjectType", "Article"));

        var first = await searcher.GetPagedAsync<SearchDocument>(query, new PaginationRequest { CurrentPage = 1, PageSize = 2 });
        var second = await searcher.GetPagedAsync<SearchDocument>(query, new PaginationRequest { CurrentPage = 2, PageSize = 2 });

        // All hits score alike, so they come in index order.
        Assert.Equal(new[] { "id1", "id2" }, first.Content!.Select(x => x.Id));
        var last = Assert.Single(second.Content!);
        Assert.Equal("id3", last.Id);
        Assert.Equal("Title 3", last.Title);
        Assert.Equal("Article", last.ObjectType);
        Assert.Equal(new[] { "p1" }, last.ParentIds);
        Assert.Equal("C3", last.AdditionProperties["Code"]);
        Assert.Equal(2, second.CurrentPage);
        Assert.Equal(3, first.TotalRecords);
        // Three records at two per page give ceil(3 / 2) = 2 pages.
        Assert.Equal(2, first.TotalPages);
    }
}
