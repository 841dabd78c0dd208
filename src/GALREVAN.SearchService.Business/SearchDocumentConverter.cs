/*
 * Builds a SearchDocument from any domain object for indexing. AutoMapper copies matching
 * properties first, then marker interfaces on the object fill the application, owner, image and
 * access fields. Objects with metadata get a search keyword built from title, description and text
 * taken from the metadata. A subclass can add data through AdditionInfo, and objects that end with
 * no keyword are dropped by returning null.
 */
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities.Interfaces;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.SearchService.Entities;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace GALREVAN.SearchService.Business
{
    public class SearchDocumentConverter : ISearchDocumentConverter
    {
        public virtual SearchDocument ConvertFromObject<T>(T item)
        {
            var result = AutoMapperUtils.AutoMap<T, SearchDocument>(item);

            // Uses the compile-time type T, so calling with a base-typed variable stores the base
            // type's name.
            result.ObjectType = typeof(T).Name;
            result.Original = item;

            if (item is IApplicationEntity applicationEntity)
            {
                result.ApplicationId = applicationEntity.ApplicationId.ToString();
            }

            if (item is IOwnerEntity ownerEntity)
            {
                result.OwnerId = ownerEntity.OwnerId.ToString();
            }

            if (item is IImageEntity imageEntity)
            {
                result.ImageUrl = imageEntity.ImageUrl.ToString();
            }

            if (item is IACLBaseEntity aclEntity)
            {
                result.ACLObject = aclEntity.ACLObject;
            }

            if (item is IMetadataContent metadataContent)
            {
                var keywordContent = string.Empty;
                if (metadataContent.MetadataContent != null && !string.IsNullOrWhiteSpace(metadataContent.MetadataContent))
                {
                    keywordContent = GetKeywordFromMetadata(metadataContent.MetadataContent);
                }
                // Example: Title "Red chair", Description "Oak" and metadata keywords " wood" give
                // "Red chair Oak  wood".
                result.SearchKeyword = $"{result.Title} {result.Description} {keywordContent}";
            }
            
            // Runs before the keyword check, so an override can set SearchKeyword and keep a
            // document that would otherwise be dropped.
            AdditionInfo(result);

            // Callers must handle null, which is returned when all keyword parts are empty and the
            // text is only spaces.
            if (string.IsNullOrWhiteSpace(result.SearchKeyword))
            {
                return null;
            }

            return result;
        }

        protected virtual void AdditionInfo(SearchDocument document)
        {

        }

        protected virtual string GetKeywordFromMetadata(string metaContent)
        {
            try
            {
                var result = string.Empty;
                // Each element of the JSON array comes back as a JsonElement.
                var jsonParts = JsonSerializer.Deserialize<List<dynamic>>(metaContent);
                if (jsonParts == null)
                {
                    return string.Empty;
                }
                foreach (JsonElement jsonPart in jsonParts)
                {
                    try
                    {
                        // An element with no "fieldValues" property, or one that is not an object,
                        // throws here and is skipped; an array value is appended as raw JSON text.
                        var fieldValues = jsonPart.GetProperty("fieldValues").ToString();
                        if (!string.IsNullOrWhiteSpace(fieldValues))
                        {
                            result += $" {fieldValues}";
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // Example: [{"fieldValues":"blue"},{"x":1}] gives " blue".
                return result;
            }
            catch (Exception)
            {
                //Not Json
                return Utils.StripHTML(metaContent);
            }
        }
    }
}
