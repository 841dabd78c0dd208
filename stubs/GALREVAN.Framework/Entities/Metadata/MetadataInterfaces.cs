// Stand-in for the maker's framework (GALREVAN.Framework.Entities.Metadata): the metadata interfaces.
namespace GALREVAN.Framework.Entities.Metadata;

public class MetadataValue
{
    public string FieldName { get; set; } = string.Empty;
    public string? FieldValues { get; set; }
}

public interface IMetadataContent { string? MetadataContent { get; set; } }
public interface IMetadataContentObjs { List<MetadataValue>? MetadataContentObjs { get; set; } }
public interface IMetadataObjs { List<MetadataValue>? MetadataObjs { get; set; } }
