// Stand-in for the maker's framework (GALREVAN.Framework.Entities.Interfaces): the entity interfaces.
namespace GALREVAN.Framework.Entities.Interfaces;

public interface IIdEntity { Guid Id { get; set; } }
public interface IApplicationEntity { Guid ApplicationId { get; set; } }
public interface IOwnerEntity { Guid OwnerId { get; set; } }
public interface IImageEntity { string? ImageUrl { get; set; } }
public interface INameEntity { string? Name { get; set; } }
public interface ITitleEntity { string? Title { get; set; } }
public interface IDescriptionEntity { string? Description { get; set; } }
public interface IContentEntity { string? Content { get; set; } }
public interface ICodeEntity { string? Code { get; set; } }
public interface ITypeEntity { string? Type { get; set; } }
public interface IKeywordsEntity { string? Keywords { get; set; } }
public interface IIsActiveEntity { bool? IsActive { get; set; } }
public interface IParentChildEntity { Guid? ParentId { get; set; } }
public interface IRelationEntity { object? RelatedObjs { get; set; } }

public interface IIsPublishEntity { bool? IsPublish { get; set; } }

public interface IPublishEntity : IIsPublishEntity
{
    DateTime? PublishStartDate { get; set; }
    DateTime? PublishEndDate { get; set; }
}

public interface IBaseEntity
{
    Guid? CreatedByUserId { get; set; }
    Guid? LastModifiedByUserId { get; set; }
    DateTime? CreatedOnDate { get; set; }
    DateTime? LastModifiedOnDate { get; set; }
}

public class ACLObject
{
}

public interface IACLBaseEntity { ACLObject? ACLObject { get; set; } }

public class LabelObject
{
    public string? ObjectName { get; set; }
}

public interface ILabelObjectsEntity { List<LabelObject>? LabelsObjs { get; set; } }
