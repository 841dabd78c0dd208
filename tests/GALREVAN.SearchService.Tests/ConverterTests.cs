/*
 * Checks the converters between entities and SearchDocument records: field mapping, keyword text,
 * the null result for an entity without text, and the way back, where the getter's stored object
 * wins over one rebuilt from the document. SearchDocumentConverter, whose ConvertFromObject is
 * synchronous, and LucenSearchDocumentConverter get narrower checks.
 */
using GALREVAN.Framework.Entities.Interfaces;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.SearchService.Business;
using GALREVAN.SearchService.Business.Implementation;
using GALREVAN.SearchService.Entities;

namespace GALREVAN.SearchService.Tests;

public class ConverterTests
{
    private static DefaultSearchDocumentConverter<Article> Converter(ISearchObjectGetterService<Article>? getter = null)
    {
        return new DefaultSearchDocumentConverter<Article>(new DefaultSearchDocumentBuilder<Article>(), getter);
    }

    [Fact]
    public async Task ConvertFromObject_BuildsDocumentWithStrippedUnmarkedKeywords()
    {
        var acl = new ACLObject();
        var article = new Article
        {
            ApplicationId = Guid.NewGuid(),
            OwnerId = Guid.NewGuid(),
            Name = "Bài viết mới",
            Title = "Tiêu đề",
            Description = "Mô tả ngắn",
            Content = "<p>Nội dung <b>chính</b></p>",
            Code = "A-1",
            LabelsObjs = new List<LabelObject> { new() { ObjectName = "Tin tức" } },
            ACLObject = acl,
            MetadataContentObjs = new List<MetadataValue> { new() { FieldName = "TacGia", FieldValues = "Khác" }, new() { FieldName = "TacGia", FieldValues = "Nguyễn Văn Đức" } },
        };

        var doc = await Converter().ConvertFromObject(article);

        Assert.Equal(article.Id.ToString(), doc.Id);
        Assert.Equal(article.ApplicationId.ToString(), doc.ApplicationId);
        Assert.Equal(article.OwnerId.ToString(), doc.OwnerId);
        Assert.Equal("Article", doc.ObjectType);
        // Title takes Name when one is set, and Content is expected to join Name, Title and
        // Description with spaces, not to carry the entity's HTML Content.
        Assert.Equal("Bài viết mới", doc.Title);
        Assert.Equal("Mô tả ngắn", doc.Description);
        Assert.Equal("Bài viết mới Tiêu đề Mô tả ngắn", doc.Content);
        Assert.Same(acl, doc.ACLObject);
        Assert.Equal("Tin tức", Assert.Single(doc.LabelsObjs!).ObjectName);
        Assert.Equal("A-1", doc.AdditionProperties["Code"]);
        // Both metadata entries are named TacGia and the expected value is the second, so a later
        // entry with the same name replaces an earlier one.
        Assert.Equal("Nguyễn Văn Đức", doc.Metadata!["TacGia"]);
        // SearchKeyword should hold tag-free, lowercased text both with Vietnamese marks and
        // without: "<p>Nội dung <b>chính</b></p>" must give "nội dung chính" and "noi dung chinh",
        // and label and metadata values appear unmarked, with đ turned into d.
        Assert.DoesNotContain("<", doc.SearchKeyword);
        Assert.Contains("nội dung chính", doc.SearchKeyword);
        Assert.Contains("noi dung chinh", doc.SearchKeyword);
        Assert.Contains("tin tuc", doc.SearchKeyword);
        Assert.Contains("nguyen van duc", doc.SearchKeyword);
        Assert.Equal("Tiêu đề", (await Converter().ConvertFromObject(new Article { Title = "Tiêu đề" })).Title);
    }

    [Fact]
    public async Task ConvertFromObject_WithoutText_GivesNoDocument()
    {
        // An Article with no text fields set gives null from both converters instead of an empty
        // document.
        Assert.Null(await Converter().ConvertFromObject(new Article()));
        Assert.Null(new SearchDocumentConverter().ConvertFromObject(new Article()));
    }

    [Fact]
    public async Task ConvertToObject_UsesGetterElseBuildsFromDocument()
    {
        var getter = new ArticleGetter();
        var stored = new Article { ApplicationId = Guid.NewGuid(), Title = "stored" };
        getter.Articles.Add(stored);
        var converter = Converter(getter);

        // The stored article matches by its Id and ApplicationId strings, so the getter's own
        // instance is returned.
        var found = await converter.ConvertToObject(new SearchDocument { Id = stored.Id.ToString(), ApplicationId = stored.ApplicationId.ToString() });
        var id = Guid.NewGuid();
        // This fresh id is not in the getter's list, so the Article must be rebuilt from the
        // document's fields.
        var built = await converter.ConvertToObject(new SearchDocument
        {
            Id = id.ToString(), ApplicationId = stored.ApplicationId.ToString(), Title = "From index", Description = "desc", Code = "C-2",
        });

        Assert.Same(stored, found);
        Assert.NotNull(built);
        Assert.Equal(id, built.Id);
        Assert.Equal(stored.ApplicationId, built.ApplicationId);
        Assert.Equal("From index", built.Title);
        // Name is filled from the document's Title, since SearchDocument has no name field.
        Assert.Equal("From index", built.Name);
        Assert.Equal("desc", built.Description);
        Assert.Equal("C-2", built.Code);
    }

    [Fact]
    public void SearchDocumentConverter_TakesKeywordsFromMetadata_AndGivesOriginalBack()
    {
        var converter = new SearchDocumentConverter();
        // MetadataContent comes once as a JSON array of fieldName and fieldValues pairs and once
        // as HTML; keywords are expected from the JSON values and from the HTML's tag-free text.
        var article = new Article { Title = "Lucene", Description = "notes", MetadataContent = "[{\"fieldName\":\"Author\",\"fieldValues\":\"Doug Cutting\"}]" };

        var fromJson = converter.ConvertFromObject(article);
        var fromHtml = converter.ConvertFromObject(new Article { Title = "Html", MetadataContent = "<p>plain <b>text</b></p>" });

        Assert.Equal("Article", fromJson.ObjectType);
        Assert.Contains("Lucene notes", fromJson.SearchKeyword);
        Assert.Contains("Doug Cutting", fromJson.SearchKeyword);
        Assert.Contains("plain text", fromHtml.SearchKeyword);
        // The document carries the source entity, and ConvertOriginal gives it back as an Article
        // with the same Id and Title.
        var original = fromJson.ConvertOriginal<Article>();
        Assert.Equal(article.Id, original.Id);
        Assert.Equal("Lucene", original.Title);
    }

    [Fact]
    public async Task LucenSearchDocumentConverter_MapsObject()
    {
        var article = new Article { Title = "Lucene", Description = "notes" };

        var doc = await new LucenSearchDocumentConverter<Article>().ConvertFromObject(article);

        Assert.Equal(article.Id.ToString(), doc.Id);
        Assert.Equal("Lucene", doc.Title);
        Assert.Equal("notes", doc.Description);
        Assert.Equal("Article", doc.OriginalType);
    }
}
