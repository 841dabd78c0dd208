/*
 * Fixtures for the search tests. Article implements the framework's id, text, label, access and
 * metadata interfaces so the converters have every field to map, and it gets a fresh Guid per
 * instance. ArticleGetter serves articles from an in-memory list, and ListLogger records each log
 * call for assertions.
 */
using GALREVAN.Framework.Entities.Interfaces;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.SearchService.Business;
using Microsoft.Extensions.Logging;

namespace GALREVAN.SearchService.Tests;

public class Article : IIdEntity, IApplicationEntity, IOwnerEntity, INameEntity, ITitleEntity, IDescriptionEntity,
    IContentEntity, ICodeEntity, ITypeEntity, ILabelObjectsEntity, IACLBaseEntity, IMetadataContentObjs, IMetadataContent
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid ApplicationId { get; set; }
    public Guid OwnerId { get; set; }
    public string? Name { get; set; }
    public string? Title { get; set; }
    public string? Description { get; set; }
    public string? Content { get; set; }
    public string? Code { get; set; }
    public string? Type { get; set; }
    public List<LabelObject>? LabelsObjs { get; set; }
    public ACLObject? ACLObject { get; set; }
    public List<MetadataValue>? MetadataContentObjs { get; set; }
    public string? MetadataContent { get; set; }
}

public class ArticleGetter : DefaultSearchObjectGetterService<Article>
{
    public List<Article> Articles { get; } = new();

    public override Task<Article> FindSearchObjectAsync(string applicationId, string id)
    {
        // Matches on the Guids' string forms, so ids must come in the default lowercase hyphenated
        // format; with no match the task gives null despite the non-nullable type.
        return Task.FromResult(Articles.FirstOrDefault(x => x.ApplicationId.ToString() == applicationId && x.Id.ToString() == id)!);
    }
}

public class ListLogger<T> : ILogger<T>
{
    public List<(LogLevel Level, Exception? Exception)> Entries { get; } = new();

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

    public bool IsEnabled(LogLevel logLevel) => true;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        // Only the level and exception are kept; the message, event id and state are dropped.
        Entries.Add((logLevel, exception));
    }
}
