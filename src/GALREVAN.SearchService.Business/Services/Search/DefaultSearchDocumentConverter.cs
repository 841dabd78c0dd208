/*
 * Turns a domain object into a SearchDocumentResponseModel and back. ConvertFromObject fills the
 * document through a fixed order of overridable steps: raw mapping, then ids and texts from the
 * document builder, ACL, extra filter properties, metadata, and finally a keyword string built
 * from content, texts, labels and metadata. The document is dropped when that keyword string ends
 * up blank. ConvertToObject prefers the object getter's stored copy and otherwise builds a new T
 * from the document's fields. Which fields are read or written depends only on the marker
 * interfaces the item implements.
 */
using GALREVAN.Framework.Common;
using GALREVAN.Framework.ElasticSearch;
using GALREVAN.Framework.Entities.Interfaces;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.SearchService.Entities;
using System.Text.Json;

namespace GALREVAN.SearchService.Business
{
    /// <summary>
    /// Kept only as an alias; it adds nothing beyond forwarding both constructor arguments to
    /// DefaultSearchDocumentConverter.
    /// </summary>
    [Obsolete("Use DefaultSearchDocumentConverter instead.")]
    public class SearchDocumentConverter<T> : DefaultSearchDocumentConverter<T>
    {
        public SearchDocumentConverter(ISearchDocumentBuilder<T> searchDocumentBuilder, ISearchObjectGetterService<T>? searchObjectGetterService) : base(searchDocumentBuilder, searchObjectGetterService)
        {
        }
    }
    public class DefaultSearchDocumentConverter<T> : ISearchDocumentConverter<T>
    {
        private readonly ISearchDocumentBuilder<T> _searchDocumentBuilder;
        /// <summary>
        /// May be null; in that case ConvertToObject always rebuilds the object from the document.
        /// </summary>
        private readonly ISearchObjectGetterService<T>? _searchObjectGetterService;

        public DefaultSearchDocumentConverter(ISearchDocumentBuilder<T> searchDocumentBuilder, ISearchObjectGetterService<T>? searchObjectGetterService)
        {
            _searchDocumentBuilder = searchDocumentBuilder;
            _searchObjectGetterService = searchObjectGetterService;
        }

        /// <summary>
        /// The steps run in this order because later ones read earlier results. BuildSearchKeyword
        /// reads document.AdditionInfo, so anything that fills it must run first.
        /// AddMoreKeywordInfo runs after SearchKeyword is set, so an override can extend or replace
        /// it before the blank check.
        /// </summary>
        public virtual async Task<SearchDocumentResponseModel> ConvertFromObject(T item)
        {
            // Starts from the AutoMap copy of the item; the lines below then overwrite the type
            // names and ids.
            var doc = item.AutoMap<T, SearchDocumentResponseModel>();
            doc.OriginalType = typeof(T).Name;
            if (item is IApplicationEntity appEntity)
                doc.ApplicationId = appEntity.ApplicationId.ToString();
            // A blank Type falls back to the class name, so a Product with no Type gets ObjectType
            // "Product".
            if (item is ITypeEntity typeEntity && !string.IsNullOrWhiteSpace(typeEntity.Type))
                doc.ObjectType = typeEntity.Type;
            else
                doc.ObjectType = typeof(T).Name;
            doc.ObjectGetterService = typeof(T).FullName;
            // A fresh dictionary that BuildAdditionProperties writes into; it must exist before
            // that step runs.
            doc.AdditionProperties = new Dictionary<string, object>();

            await BuildOriginal(doc, item);

            await AddDocumentInfo(doc, item);
            await AddAclInfo(doc, item);
            await BuildAdditionProperties(doc, item);
            await BuildMetadataContent(doc, item);
            doc.SearchKeyword = await BuildSearchKeyword(doc, item);
            await AddMoreKeywordInfo(doc, item);

            // A document without any keyword is not returned; the caller gets null instead.
            if (string.IsNullOrWhiteSpace(doc.SearchKeyword))
                return null;
            return doc;
        }

        /// <summary>
        /// Returns the getter's stored object when one is found by the document's ApplicationId and
        /// Id. Only otherwise is a new T created and filled from the document.
        /// </summary>
        public virtual async Task<T?> ConvertToObject(SearchDocumentResponseModel document)
        {
            if (_searchObjectGetterService != null)
            {
                var searchObject = await _searchObjectGetterService.FindSearchObjectAsync(document.ApplicationId, document.Id);
                if (searchObject != null)
                    return searchObject;
            }

            // Requires T to have a public parameterless constructor; Activator throws otherwise.
            var item = (T)Activator.CreateInstance(typeof(T));
            if (item is IIdEntity idEntity)
            {
                // A missing or malformed id makes Guid.Parse throw; the empty catch leaves the
                // default Guid in place, and the two ids below behave the same way.
                try
                {
                    idEntity.Id = Guid.Parse(document.Id);
                }
                catch { }
            }
            if (item is IApplicationEntity appEntity)
            {
                try
                {
                    appEntity.ApplicationId = Guid.Parse(document.ApplicationId);
                }
                catch { }
            }
            if (item is IOwnerEntity ownerEntity)
            {
                try
                {
                    ownerEntity.OwnerId = Guid.Parse(document.OwnerId);
                }
                catch { }
            }

            if (item is IImageEntity outputImageEntity)
                outputImageEntity.ImageUrl = document.ImageUrl;

            if (item is IACLBaseEntity outputACLEntity)
                outputACLEntity.ACLObject = document.ACLObject;

            if (item is ILabelObjectsEntity outputLabelEntity)
                outputLabelEntity.LabelsObjs = document.LabelsObjs;

            if (item is IACLBaseEntity aclBaseEntity && aclBaseEntity.ACLObject != null)
                aclBaseEntity.ACLObject = document.ACLObject;

            if (item is IContentEntity contentEntity && !string.IsNullOrEmpty(document.Content))
                contentEntity.Content = document.Content;

            // Title feeds both Name and Title. A whitespace-only title still sets Name, because
            // that check is IsNullOrEmpty, but it does not set Title.
            if (item is INameEntity nameEntity && !string.IsNullOrEmpty(document.Title))
                nameEntity.Name = document.Title;

            if (item is ITitleEntity titleEntity && !string.IsNullOrWhiteSpace(document.Title))
                titleEntity.Title = document.Title;

            // Copied unconditionally, so a null Code on the document sets a null Code on the
            // object.
            if (item is ICodeEntity codeEntity)
                codeEntity.Code = document.Code;

            if (item is IDescriptionEntity descriptionEntity && !string.IsNullOrWhiteSpace(document.Description))
                descriptionEntity.Description = document.Description;

            return item;
        }

        /// <summary>
        /// A hook that does nothing in the base class; it runs first, before any field is filled
        /// from the item.
        /// </summary>
        protected virtual async Task BuildOriginal(SearchDocumentResponseModel document, T item)
        {
            await Task.Delay(0);
        }

        /// <summary>
        /// Overwrites the ids with the item's own values and takes Title, Description and Content
        /// from the injected document builder.
        /// </summary>
        protected virtual async Task AddDocumentInfo(SearchDocumentResponseModel document, T item)
        {
            if (item is IIdEntity idEntity)
                document.Id = idEntity.Id.ToString();
            if (item is IApplicationEntity appEntity)
                document.ApplicationId = appEntity.ApplicationId.ToString();
            if (item is IOwnerEntity ownerEntity)
                document.OwnerId = ownerEntity.OwnerId.ToString();

            document.Title = await _searchDocumentBuilder.BuildDocumentTitle(item);
            document.Description = await _searchDocumentBuilder.BuildDocumentDescription(item);
            document.Content = await _searchDocumentBuilder.BuildDocumentContent(item);

            if (item is IImageEntity outputImageEntity)
                document.ImageUrl = outputImageEntity.ImageUrl?.ToString();

            // Labels and Code are copied only when they are not null; otherwise the document keeps
            // whatever it already had.
            if (item is ILabelObjectsEntity outputLabelEntity && outputLabelEntity.LabelsObjs != null)
                document.LabelsObjs = outputLabelEntity.LabelsObjs;

            if (item is ICodeEntity codeEntity && codeEntity.Code != null)
                document.Code = codeEntity.Code;

            await Task.Delay(0);
        }

        /// <summary>
        /// Copies the item's ACLObject onto the document and returns an already completed task.
        /// </summary>
        protected virtual Task AddAclInfo(SearchDocumentResponseModel document, T item)
        {
            if (item is IACLBaseEntity outputACLEntity)
                document.ACLObject = outputACLEntity.ACLObject;

            if (item is IACLBaseEntity aclBaseEntity && aclBaseEntity.ACLObject != null)
                document.ACLObject = aclBaseEntity.ACLObject;
            return Task.CompletedTask;
        }

        /// <summary>
        /// An empty hook that runs after SearchKeyword has been assigned, so an override can append
        /// to it or replace it.
        /// </summary>
        protected virtual async Task AddMoreKeywordInfo(SearchDocumentResponseModel document, T item)
        {
            await Task.Delay(0);
        }

        /// <summary>
        /// Collects filter fields into AdditionProperties through TryAddProps, which skips nulls
        /// and blank strings. For example, a null Code becomes "" and is skipped, while an unset
        /// IsPublish is stored as false.
        /// </summary>
        protected virtual async Task BuildAdditionProperties(SearchDocumentResponseModel document, T item)
        {
            var docProperties = document.AdditionProperties;

            if (item is ICodeEntity codeEntity)
                TryAddProps(docProperties, nameof(ICodeEntity.Code), codeEntity.Code ?? "");

            if (item is IIsActiveEntity isActiveEntity)
                TryAddProps(docProperties, nameof(IIsActiveEntity.IsActive), isActiveEntity.IsActive);

            if (item is IParentChildEntity categoryEntity)
                TryAddProps(docProperties, nameof(IParentChildEntity.ParentId), categoryEntity.ParentId);

            if (item is IPublishEntity publishEntity)
            {
                TryAddProps(docProperties, nameof(IIsPublishEntity.IsPublish), publishEntity.IsPublish.GetValueOrDefault());
                TryAddProps(docProperties, nameof(IPublishEntity.PublishStartDate), publishEntity.PublishStartDate);
                TryAddProps(docProperties, nameof(IPublishEntity.PublishEndDate), publishEntity.PublishEndDate);
            }

            if (item is IRelationEntity relationEntity)
                TryAddProps(docProperties, nameof(relationEntity.RelatedObjs), relationEntity.RelatedObjs);

            if (item is IBaseEntity baseAuditEntity)
            {
                TryAddProps(docProperties, nameof(baseAuditEntity.CreatedByUserId), baseAuditEntity.CreatedByUserId);
                TryAddProps(docProperties, nameof(baseAuditEntity.LastModifiedByUserId), baseAuditEntity.LastModifiedByUserId);
                TryAddProps(docProperties, nameof(baseAuditEntity.CreatedOnDate), baseAuditEntity.CreatedOnDate);
                TryAddProps(docProperties, nameof(baseAuditEntity.LastModifiedOnDate), baseAuditEntity.LastModifiedOnDate);
            }
            await Task.Delay(0);
        }

        /// <summary>
        /// Flattens both metadata lists into one FieldName-to-FieldValues map. MetadataObjs is read
        /// second, so when both lists share a FieldName its value wins. The document always gets a
        /// map, which is empty when neither list has entries.
        /// </summary>
        protected virtual async Task BuildMetadataContent(SearchDocumentResponseModel document, T item)
        {
            Dictionary<string, object> metadataObject = new();
            if (item is IMetadataContentObjs metadataContent &&
                metadataContent.MetadataContentObjs != null && metadataContent.MetadataContentObjs.Any())
            {
                foreach (var metadataValue in metadataContent.MetadataContentObjs)
                {
                    metadataObject[metadataValue.FieldName] = metadataValue.FieldValues;
                }
            }

            if (item is IMetadataObjs metadataObj &&
                metadataObj.MetadataObjs != null && metadataObj.MetadataObjs.Any())
            {
                foreach (var metadataValue in metadataObj.MetadataObjs)
                {
                    metadataObject[metadataValue.FieldName] = metadataValue.FieldValues;
                }
            }
            document.Metadata = metadataObject;
            await Task.Delay(0);
        }

        /// <summary>
        /// Builds a comma-separated, lower-cased keyword list in this order: content with HTML
        /// stripped, description, title, name, label names, values parsed from the metadata JSON,
        /// AdditionInfo entries, and finally metadata field values. AddKeyword skips pieces that
        /// are already present. A non-empty Keywords value is returned as it is, skipping
        /// everything else, including the final StripHTML.
        /// </summary>
        protected virtual async Task<string> BuildSearchKeyword(SearchDocumentResponseModel document, T item)
        {
            string sbKeyword = string.Empty;
            // neu object nay co search keywords -> lay gia tri nay lam keyword
            if (item is IKeywordsEntity keywordsEntity && !string.IsNullOrEmpty(keywordsEntity.Keywords))
                return keywordsEntity.Keywords;

            // xu ly content, metadata

            if (item is IContentEntity contentEntity && !string.IsNullOrEmpty(contentEntity.Content))
            {
                string stripContent = Utils.StripHTML(contentEntity.Content);
                sbKeyword = AddKeyword(sbKeyword, stripContent);
            }

            if (item is IDescriptionEntity descriptionEntity && !string.IsNullOrWhiteSpace(descriptionEntity.Description))
            {
                sbKeyword = AddKeyword(sbKeyword, descriptionEntity.Description);
            }

            if (item is ITitleEntity titleEntity && !string.IsNullOrWhiteSpace(titleEntity.Title))
            {
                sbKeyword = AddKeyword(sbKeyword, titleEntity.Title);
            }

            if (item is INameEntity nameEntity && !string.IsNullOrEmpty(nameEntity.Name))
            {
                sbKeyword = AddKeyword(sbKeyword, nameEntity.Name);
            }

            if (item is ILabelObjectsEntity labelObjectsEntity &&
                labelObjectsEntity.LabelsObjs != null && labelObjectsEntity.LabelsObjs.Any())
            {
                foreach (var labelName in labelObjectsEntity.LabelsObjs.Select(x => x.ObjectName))
                {
                    sbKeyword = AddKeyword(sbKeyword, labelName);
                }
            }

            // nếu có json như Metadata v2, thì tách trong json ra

            string keywordMetadata = string.Empty;

            // Only a non-blank MetadataContent is parsed; its extracted fieldValues text is added
            // as keywords.
            if (item is IMetadataContent objContentMetadata && objContentMetadata.MetadataContent != null && !string.IsNullOrWhiteSpace(objContentMetadata.MetadataContent))
            {
                keywordMetadata = GetKeywordFromMetadata(objContentMetadata.MetadataContent);
                if (!string.IsNullOrWhiteSpace(keywordMetadata))
                {
                    sbKeyword = AddKeyword(sbKeyword, keywordMetadata);
                }
            }

            // tìm những thuộc tính chọn lọc txt -> kiểm tra nếu là text? AddKeyword
            var keywordFromReference = string.Empty;
            // AdditionInfo is read from the document, not from the item, so it must be set by an
            // earlier step or by the initial mapping.
            if (document.AdditionInfo != null && document.AdditionInfo.Any())
            {
                foreach (var info in document.AdditionInfo)
                {
                    sbKeyword = AddKeyword(sbKeyword, info);
                }
            }

            if (!string.IsNullOrWhiteSpace(keywordFromReference))
            {
                sbKeyword = AddKeyword(sbKeyword, keywordFromReference);
            }

            if (!string.IsNullOrWhiteSpace(keywordMetadata))
            {
                sbKeyword = AddKeyword(sbKeyword, keywordMetadata);
            }

            if (item is IMetadataContentObjs metadataContent &&
                metadataContent.MetadataContentObjs != null && metadataContent.MetadataContentObjs.Any())
            {
                foreach (var metadataValue in metadataContent.MetadataContentObjs)
                {
                    if (!string.IsNullOrWhiteSpace(metadataValue.FieldValues))
                        sbKeyword = AddKeyword(sbKeyword, metadataValue.FieldValues);
                }
            }

            await Task.Delay(0);

            // StripHTML is applied once more to the whole list after trimming.
            return Utils.StripHTML(sbKeyword.Trim());
        }

        /// <summary>
        /// Round-trips the object through JSON and collects each entry's fieldValues. If parsing or
        /// enumeration throws, the object's ToString() with HTML stripped is used instead.
        /// </summary>
        protected virtual string GetKeywordFromMetadata(object metadataObjectContent)
        {
            try
            {
                var sbKeyword = string.Empty;
                var jtoken = JsonSerializer.Deserialize<dynamic>(JsonSerializer.Serialize(metadataObjectContent));
                foreach (JsonElement mt in jtoken)
                {
                    try
                    {
                        var fieldValues = mt.GetProperty("fieldValues").ToString();
                        if (!string.IsNullOrWhiteSpace(fieldValues))
                            sbKeyword += " " + fieldValues;
                    }
                    catch { }
                }
                return sbKeyword;
            }
            catch
            {
                return Utils.StripHTML(metadataObjectContent.ToString());
            }
        }

        /// <summary>
        /// Expects a JSON array of objects: for [{"fieldValues":"red"},{"x":1}] it returns " red",
        /// and the inner catch skips the entry without fieldValues. Text that is not such an array
        /// falls back to the raw text with HTML stripped, and the JSON literal null yields an empty
        /// string.
        /// </summary>
        protected virtual string GetKeywordFromMetadata(string metaContent)

        {
            try
            {
                var sbKeyword = string.Empty;
                var lstJsonTokens = JsonSerializer.Deserialize<List<dynamic>>(metaContent);
                if (lstJsonTokens == null)
                    return string.Empty;
                foreach (JsonElement jtoken in lstJsonTokens)
                {
                    try
                    {
                        var fieldValues = jtoken.GetProperty("fieldValues").ToString();
                        if (!string.IsNullOrWhiteSpace(fieldValues))
                            sbKeyword += " " + fieldValues;
                    }
                    catch { }
                }

                return sbKeyword;
            }
            catch
            {
                return Utils.StripHTML(metaContent);
            }
        }



        /// <summary>
        /// Ignores null values and strings that are empty or whitespace. The key is first passed
        /// through ElasticUtils.BuildKey, and an existing entry under that key is overwritten.
        /// </summary>
        protected virtual void TryAddProps(Dictionary<string, object> props, string key, object value)
        {
            if (value == null || (value is string str && string.IsNullOrWhiteSpace(value.ToString())))
                return;
            key = ElasticUtils.BuildKey(key);
            if (props.ContainsKey(key))
                props[key] = value;
            else
                props.Add(key, value);
        }

        /// <summary>
        /// Splits on commas, periods and semicolons and drops blank pieces. Each remaining piece is
        /// lower-cased, trimmed and appended with a trailing comma, unless currentKeyword already
        /// contains it as a substring. For "Red. Blue" on an empty list the first pass gives
        /// "red,blue,"; a later "re" would be skipped because "red" contains it.
        /// </summary>
        protected virtual string AddKeyword(string currentKeyword, string additionKeywords)
        {
            var singleKeywords = additionKeywords.Split(',', '.', ';');

            foreach (var item in singleKeywords.Where(x => !string.IsNullOrEmpty(x.Trim())))
            {
                var itemClean = Utils.StripHTML(item).ToLower().Trim();
                if (!currentKeyword.Contains(itemClean))
                    currentKeyword += itemClean + ",";
            }

            // The second pass appends the Utils.RemoveVietnameseSign form of each piece under the
            // same containment rule, so a form equal to one already added is not repeated.
            foreach (var item in singleKeywords.Where(x => !string.IsNullOrEmpty(x.Trim())))
            {
                var itemClean = Utils.RemoveVietnameseSign(Utils.StripHTML(item).ToLower()).Trim();
                if (!currentKeyword.Contains(itemClean))
                    currentKeyword += itemClean + ",";
            }
            return currentKeyword;
        }
    }
}
