/*
 * Holds one indexed record in flat form: ids as strings, display text, a search keyword field,
 * parent ids, extra properties, metadata, labels, an access object and the source object. Required
 * strings start empty, and the lists and the property dictionary start as new empty instances, so
 * a fresh instance has no null there; Metadata, labels and the access object may stay null.
 */
using GALREVAN.Framework.Entities.Interfaces;

namespace GALREVAN.SearchService.Entities
{
    public class SearchDocument
    {
        public string Id { get; set; } = string.Empty;
        public string ApplicationId { get; set; } = string.Empty;
        public string? OwnerId { get; set; }
        public string ObjectType { get; set; } = string.Empty;
        public string? OriginalType { get; set; }
        public string? ObjectGetterService { get; set; }
        public string? Code { get; set; }
        public string? Title { get; set; }
        public string? Description { get; set; }
        public string? Content { get; set; }
        public string? ImageUrl { get; set; }
        public string? SearchKeyword { get; set; }
        public List<string> ParentIds { get; set; } = new();
        public List<string> AdditionInfo { get; set; } = new();
        public Dictionary<string, object> AdditionProperties { get; set; } = new();
        public Dictionary<string, object>? Metadata { get; set; }
        public List<LabelObject>? LabelsObjs { get; set; }
        public ACLObject? ACLObject { get; set; }
        public object? Original { get; set; }
    }
}
