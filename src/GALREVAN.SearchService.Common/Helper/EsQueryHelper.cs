/*
 * Builds NEST query and sort objects for searching SearchDocument entries in Elasticsearch. It
 * covers access filters from user and role lists, metadata filter trees, label and full-text
 * multi-match queries, term lists and field sorts. Each public method returns a QueryContainer or
 * a sort list that the caller puts into a larger search request. The helper keeps no state, so its
 * methods can be called in any order. Metadata filters are built in three layers: a list of
 * conditions chained pairwise, each condition's filters, and each filter's comparisons, where the
 * string "AND" selects must and any other value selects should.
 */
using Elasticsearch.Net;
using Microsoft.CSharp.RuntimeBinder;
using Nest;
using System.Text.Json;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System;
using System.Text.Json.Serialization;
using GALREVAN.Metadata.Models.Query;
using Microsoft.Extensions.Logging;
using GALREVAN.SearchService.Business;
using GALREVAN.SearchService.Entities;
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Entities.Enums;
using GALREVAN.Framework.Business;

namespace GALREVAN.SearchService.Common.Helper
{
    /// <summary>
    /// Every method is virtual, so a derived helper can replace a field choice or a whole builder
    /// without copying the rest.
    /// </summary>
    public class EsQueryHelper : IEsQueryHelper
    {
        /// <summary>
        /// Returns one bool query whose should list holds the access clauses. Each given user adds
        /// an owner term, and each given role adds a related-role match. The user list and the role
        /// list each add one ACL bool, and the includeEmptyAcl flag adds a no-ACL clause. Because
        /// the outer bool has only should clauses, a document needs to satisfy one of them. An
        /// owner or role-code hit therefore grants a match without the editable or manage
        /// restrictions.
        /// </summary>
        public virtual QueryContainer BuildUserRoleExpression(
            IEnumerable<string> queryUsers, 
            IEnumerable<string> queryRoles,
            bool includeEmptyAcl,
            bool includeEditableOnly,
            bool includeManageOnly,
            double queryMinimumShouldMatch)
        {
            // Collects the alternatives; it stays empty when no users, no roles and no empty-ACL
            // flag are given.
            List<QueryContainer> mainQueries = new List<QueryContainer>();

            //User
            if (queryUsers != null &&  queryUsers.Any())
            {
                List<QueryContainer> queries = new List<QueryContainer>();
                List<QueryContainer> mustQueries = new List<QueryContainer>();
                foreach (var queryUser in queryUsers)
                {
                    // The ACL term uses the keyword subfield, so the user id must match exactly,
                    // with the same case.
                    queries.Add(new TermQuery { Field = Infer.Field<SearchDocument>(x => x.ACLObject.ACLItems.Suffix("objectId").Suffix("keyword")), Value = queryUser });
                    // The owner term goes straight into mainQueries, not into the ACL bool, so
                    // ownership alone is enough and ignores the access-type flags below.
                    mainQueries.Add(new TermQuery { Field = Infer.Field<SearchDocument>(x => x.OwnerId.Suffix("keyword")), Value = queryUser });
                }
                // Pins the ACL entry to the user object type, so a role with the same id as a user
                // does not satisfy this clause.
                mustQueries.Add(new TermQuery { Field = Infer.Field<SearchDocument>(x => x.ACLObject.ACLItems.Suffix("objectType").Suffix("keyword")), Value = ObjectType.User });
                // When both flags are set, both access-type terms are musts, so both values must
                // be present.
                if(includeEditableOnly)
                {
                    mustQueries.Add(new TermQuery { Field = Infer.Field<SearchDocument>(x => x.ACLObject.ACLItems.Suffix("accessType").Suffix("keyword")), Value = AccessType.DocManageOrder });
                }
                if (includeManageOnly)
                {
                    mustQueries.Add(new TermQuery { Field = Infer.Field<SearchDocument>(x => x.ACLObject.ACLItems.Suffix("accessType").Suffix("keyword")), Value = AccessType.Manage });
                }
                // MinimumShouldMatch = 1 requires at least one listed user id among the ACL object
                // ids, on top of every must term.
                mainQueries.Add(new BoolQuery()
                {
                    Must = mustQueries,
                    Should = queries,
                    MinimumShouldMatch = 1
                });
            }

            //Role
            if (queryRoles != null && queryRoles.Any())
            {
                List<QueryContainer> queries = new List<QueryContainer>();
                List<QueryContainer> mustQueries = new List<QueryContainer>();
                foreach (var queryRole in queryRoles)
                {
                    queries.Add(new TermQuery { Field = Infer.Field<SearchDocument>(x => x.ACLObject.ACLItems.Suffix("objectId").Suffix("keyword")), Value = queryRole });
                    // Unlike users, roles also match through AdditionProperties.RelatedRoleCode
                    // with a match query, using the caller's minimum-should-match value.
                    mainQueries.Add(new MatchQuery { Field = Infer.Field<SearchDocument>(x => x.AdditionProperties.Suffix("RelatedRoleCode")), Query = $"*{queryRole}*", MinimumShouldMatch = queryMinimumShouldMatch });
                }
                // Same structure as the user clause, but restricted to role ACL entries.
                mustQueries.Add(new TermQuery { Field = Infer.Field<SearchDocument>(x => x.ACLObject.ACLItems.Suffix("objectType").Suffix("keyword")), Value = ObjectType.Role });
                if (includeEditableOnly)
                {
                    mustQueries.Add(new TermQuery { Field = Infer.Field<SearchDocument>(x => x.ACLObject.ACLItems.Suffix("accessType").Suffix("keyword")), Value = AccessType.DocManageOrder });
                }
                if (includeManageOnly)
                {
                    mustQueries.Add(new TermQuery { Field = Infer.Field<SearchDocument>(x => x.ACLObject.ACLItems.Suffix("accessType").Suffix("keyword")), Value = AccessType.Manage });
                }
                mainQueries.Add(new BoolQuery()
                {
                    Must = mustQueries,
                    Should = queries,
                    MinimumShouldMatch = 1
                });
            }

            // Empty ACL
            if (includeEmptyAcl)
            {
                // Matches documents that have no ACLItems field at all, so unrestricted documents
                // are included when the flag is set.
                mainQueries.Add(new BoolQuery()
                {
                    MustNot = new List<QueryContainer>()
                    {
                        new ExistsQuery() { Field = Infer.Field<SearchDocument>(x => x.ACLObject.ACLItems) }
                    }
                });
            }

            var query = new BoolQuery()
            {
                Should = mainQueries,
            };
            return query;
        }

        /// <summary>
        /// Uses a fixed minimum-should-match of 85, which the match clauses further down receive as
        /// a double. An empty or null filter list returns an empty QueryContainer instead of
        /// calling the list overload.
        /// </summary>
        public virtual QueryContainer BuildMetadataSearch(IListMetadataFilterQuery queryObject)
        {
            if (queryObject.MetaDataQueries == null || !queryObject.MetaDataQueries.Any())
            {
                return new QueryContainer();
            }
            return BuildMetadataSearch(queryObject.MetaDataQueries, 85);
        }

        /// <summary>
        /// Same guard as above, with the caller's minimum-should-match.
        /// </summary>
        public virtual QueryContainer BuildMetadataSearch(IListMetadataFilterQuery queryObject, double queryMinimumShouldMatch)
        {
            if (queryObject.MetaDataQueries == null || !queryObject.MetaDataQueries.Any())
            {
                return new QueryContainer();
            }
            return BuildMetadataSearch(queryObject.MetaDataQueries, queryMinimumShouldMatch);
        }

        /// <summary>
        /// Chains the conditions left to right with no precedence. The combine operator used at
        /// each step comes from the previous condition. For example, with A (AND), B (OR) and C,
        /// step one gives must[A, B], and step two gives should[must[A, B], C]. The list must hold
        /// at least one item, because index 0 is read directly; the two overloads above check this
        /// before calling.
        /// </summary>
        public virtual QueryContainer BuildMetadataSearch(List<MetadataFilterQuery> queryMetaDataQueries, double queryMinimumShouldMatch)
        {
            var firstMetadataCondition = queryMetaDataQueries[0];
            var queryExpression = BuildMetadataFilterQueryExpression(firstMetadataCondition, queryMinimumShouldMatch);
            if (queryMetaDataQueries.Count >= 2)
            {
                for (int i = 1; i < queryMetaDataQueries.Count; i++)
                {
                    var metadataCondition = queryMetaDataQueries[i];
                    var nextQueryExpression = BuildMetadataFilterQueryExpression(metadataCondition, queryMinimumShouldMatch);
                    List<QueryContainer> queries = new List<QueryContainer>() { queryExpression, nextQueryExpression };
                    if (firstMetadataCondition.CombineOperators == "AND")
                    {
                        queryExpression = new BoolQuery()
                        {
                            Must = queries,
                        };
                    }
                    else
                    {
                        queryExpression = new BoolQuery()
                        {
                            Should = queries,
                        };
                    }
                    // Moves the operator source forward, so the next step uses this condition's
                    // CombineOperators.
                    firstMetadataCondition = metadataCondition;
                }
            }
            return queryExpression;
        }

        /// <summary>
        /// Parses the JSON and writes it back without indentation, so the output is a compact
        /// single line. Text that is not valid JSON makes JsonDocument.Parse throw.
        /// </summary>
        public virtual string PrettifyJsonString(string json)
        {
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                JsonSerializerOptions options = new()
                {
                    WriteIndented = false
                };
                return JsonSerializer.Serialize(document, options);
            }
        }

        /// <summary>
        /// Builds one bool-prefix multi-match per label keyword over the nested LabelsObjs objects
        /// and ORs them inside a nested query. The minimumShouldMatch value is a percentage of the
        /// keyword's terms.
        /// </summary>
        public virtual QueryContainer BuildLabelsSearchQuery(List<string> labels, double minimumShouldMatch)
        {
            List<QueryContainer> labelKeywordsQueries = new List<QueryContainer>();

            // The First() calls only give NEST a path to the element properties and are not run.
            // The boosts rank name hits (10) above code hits (5) above id hits (1).
            var fields = Infer.Field<SearchDocument>(x => x.LabelsObjs.First().ObjectName, 10).And<SearchDocument>(x => x.LabelsObjs.First().ObjectCode, 5).And<SearchDocument>(x => x.LabelsObjs.First().ObjectId);
            foreach (var kw in labels)
            {
                labelKeywordsQueries.Add(new MultiMatchQuery
                {
                    Type = TextQueryType.BoolPrefix,
                    Fields = fields,
                    Query = kw,
                    MinimumShouldMatch = MinimumShouldMatch.Percentage(minimumShouldMatch)
                });
            }
            // The query is named labels_query, so matched_queries in the response can show label
            // hits. IgnoreUnmapped stops an error on indexes that lack the nested LabelsObjs
            // mapping.
            var labelQuery = new NestedQuery
            {
                Name = "labels_query",
                Path = Infer.Field<SearchDocument>(x => x.LabelsObjs),
                IgnoreUnmapped = true,
                Query = new BoolQuery()
                {
                    Should = labelKeywordsQueries
                }
            };
            return labelQuery;
        }

        /// <summary>
        /// ORs one text query per keyword over the default boosted field set.
        /// </summary>
        public virtual QueryContainer BuildListTextSearchQuery(IEnumerable<string> keywords, double minimumShouldMatch)
        {
            var fields = GetTextSearchFields();
            return BuildListTextSearchQuery(keywords, fields, minimumShouldMatch);
        }

        /// <summary>
        /// Takes the search text and the minimum-should-match percentage from the query model.
        /// </summary>
        public virtual QueryContainer BuildFullTextSearchQuery(SearchDocumentQueryModel query)
        {
            var fields = GetTextSearchFields(query);
            return BuildFullTextSearchQuery(query.FullTextSearch, fields, query.MinimumShouldMatch);
        }

        public virtual Fields GetTextSearchFields()
        {
            return GetTextSearchFields(null);
        }

        /// <summary>
        /// Code is boosted 3, Title 2, and Description, Content and SearchKeyword 1. A hit in the
        /// code outranks the same hit in the body.
        /// </summary>
        public virtual Fields GetTextSearchFields(SearchDocumentQueryModel query)
        {
            return Infer.Field<SearchDocument>(x => x.Code, 3)
                        .And<SearchDocument>(x => x.Title, 2)
                        .And<SearchDocument>(x => x.Description)
                        .And<SearchDocument>(x => x.Content)
                        .And<SearchDocument>(x => x.SearchKeyword);
        }

        /// <summary>
        /// An empty keyword list gives a bool with an empty should list.
        /// </summary>
        public virtual QueryContainer BuildListTextSearchQuery(IEnumerable<string> keywords, Fields fields, double minimumShouldMatch)
        {
            List<QueryContainer> keywordQueries = new List<QueryContainer>();
            foreach (var kw in keywords)
            {
                keywordQueries.Add(BuildFullTextSearchQuery(kw, fields, minimumShouldMatch));
            }
            var query = new BoolQuery()
            {
                Should = keywordQueries
            };
            return query;
        }

        /// <summary>
        /// With bool_prefix, the last term of the keyword matches as a prefix, so partially typed
        /// words can match. The double becomes a percentage, for example 75 means three of four
        /// terms must match.
        /// </summary>
        public virtual QueryContainer BuildFullTextSearchQuery(string keyword, Fields fields, double minimumShouldMatch)
        {
            return new MultiMatchQuery
            {
                Type = TextQueryType.BoolPrefix,
                Fields = fields,
                Query = keyword,
                MinimumShouldMatch = MinimumShouldMatch.Percentage(minimumShouldMatch)
            };
        }

        /// <summary>
        /// One exact term per value on the same field, ORed together, so a document matches if the
        /// field equals any value.
        /// </summary>
        public virtual QueryContainer BuildListSearchQuery<T>(IEnumerable<T> values, Expression<Func<SearchDocument, object>> fieldFunc)
        {
            var fromValues = new List<QueryContainer>();
            foreach (var value in values)
            {
                fromValues.Add(new TermQuery() { Field = Infer.Field<SearchDocument>(fieldFunc), Value = value });
            }
            return new BoolQuery() { Should = fromValues };
        }

        /// <summary>
        /// Uses the built-in name-to-field map below.
        /// </summary>
        public virtual List<ISort> BuildSimpleBaseSorts(string sortExpression)
        {
            return BuildSimpleBaseSorts(sortExpression, BuildFieldBySortFieldName);
        }

        /// <summary>
        /// Turns a comma-separated expression into sorts in the given order. For example, a
        /// formatted "-CreatedOnDate,Code" gives CreatedOnDate descending and then Code.keyword
        /// ascending. Null or empty input gives an empty list.
        /// </summary>
        public virtual List<ISort> BuildSimpleBaseSorts(string sortExpression, Func<string, Field> fieldFunc)
        {
            List<ISort> sorts = new List<ISort>();
            if (string.IsNullOrEmpty(sortExpression))
            {
                return sorts;
            }

            sortExpression = QueryUtils.FormatSortInput(sortExpression);
            //fields = [-]x, [-]y, [-]z: sortExpression;
            var fields = sortExpression.Split(',');
            var sortFieldName = "";
            foreach (var field in fields)
            {
                // Only a leading '-' makes a sort descending; no sign or '+' means ascending.
                var sortOrder = (field.FirstOrDefault() == '-') ? SortOrder.Descending : SortOrder.Ascending;
                // Removes every '+' and '-' from the name, not only the leading sign, before the
                // lookup.
                sortFieldName = field.Replace("+", string.Empty).Replace("-", string.Empty);
                var sortField = fieldFunc(sortFieldName);
                // Names the map does not know give null and are dropped without error, so the
                // other fields still sort.
                if(sortField != null)
                {
                    sorts.Add(new FieldSort { Field = sortField, Order = sortOrder });
                }
            }
            return sorts;
        }

        /// <summary>
        /// The lookup is case-sensitive. String properties sort on their keyword subfield.
        /// AdditionProperties entries are used without a suffix. Any other name gives null.
        /// </summary>
        protected virtual Field BuildFieldBySortFieldName(string sortFieldName)
        {
            return sortFieldName switch
            {
                "Code" => Infer.Field<SearchDocument>(x => x.Code.Suffix("keyword")),
                "ObjectType" => Infer.Field<SearchDocument>(x => x.ObjectType.Suffix("keyword")),
                "OwnerId" => Infer.Field<SearchDocument>(x => x.OwnerId.Suffix("keyword")),
                "Id" => Infer.Field<SearchDocument>(x => x.Id.Suffix("keyword")),
                "CreatedOnDate" => Infer.Field<SearchDocument>(x => x.AdditionProperties.Suffix("CreatedOnDate")),
                "LastModifiedOnDate" => Infer.Field<SearchDocument>(x => x.AdditionProperties.Suffix("LastModifiedOnDate")),
                "IsPublish" => Infer.Field<SearchDocument>(x => x.AdditionProperties.Suffix("IsPublish")),
                "PublishStartDate" => Infer.Field<SearchDocument>(x => x.AdditionProperties.Suffix("PublishStartDate")),
                "PublishEndDate" => Infer.Field<SearchDocument>(x => x.AdditionProperties.Suffix("PublishEndDate")),
                "IsActive" => Infer.Field<SearchDocument>(x => x.AdditionProperties.Suffix("IsActive")),
                _ => null,
            };
        }

        /// <summary>
        /// Builds one query per filter object and joins them with must when LinkCombineOperators is
        /// exactly "AND". Any other value, including null or a lowercase "and", joins them with
        /// should. A null condition or an empty filter list gives an empty QueryContainer.
        /// </summary>
        protected virtual QueryContainer BuildMetadataFilterQueryExpression(MetadataFilterQuery metadataFilterQuery, double queryMinimumShouldMatch)
        {
            if(metadataFilterQuery == null || metadataFilterQuery.Filters == null || !metadataFilterQuery.Filters.Any())
            {
                return new QueryContainer();
            }
            List<QueryContainer> queries = new List<QueryContainer>();
            foreach (MetadataFilterObject metadataFilterObject in metadataFilterQuery.Filters)
            {
                QueryContainer queryExpression = BuildMetadataFilterObjectExpression(metadataFilterObject, queryMinimumShouldMatch);
                queries.Add(queryExpression);
            }

            if (metadataFilterQuery.LinkCombineOperators == "AND")
            {
                return new BoolQuery()
                {
                    Must = queries
                };
            }
            else
            {
                return new BoolQuery()
                {
                    Should = queries
                };
            }
        }

        /// <summary>
        /// Turns each comparison into a clause on Metadata.&lt;FieldName&gt; and joins them with
        /// must or should by the same "AND" rule. A comparison with no known operator adds nothing.
        /// </summary>
        protected virtual QueryContainer BuildMetadataFilterObjectExpression(MetadataFilterObject metadataFilterObject,
            double queryMinimumShouldMatch)
        {
            if (metadataFilterObject == null || metadataFilterObject.Compare == null || !metadataFilterObject.Compare.Any())
            {
                return new QueryContainer();
            }
            List<QueryContainer> queries = new List<QueryContainer>();
            foreach (var meta in metadataFilterObject.Compare)
            {
                // This compares with the literal text "null", not a null reference. Such a value
                // matches documents where the metadata field does not exist.
                if (meta.FieldValues == "null")
                {
                    queries.Add(new BoolQuery
                    {
                        MustNot = new List<QueryContainer>
                        {
                            new ExistsQuery
                            {
                                Field = Infer.Field<SearchDocument>(x => x.Metadata.Suffix(metadataFilterObject.FieldName))
                            }
                        }
                    });
                }
                else
                {
                    // The analyzed field is the default. DATE and TEXT switch to the keyword
                    // subfield below, and other data types keep this field.
                    var kwField = Infer.Field<SearchDocument>(x => x.Metadata.Suffix(metadataFilterObject.FieldName));
                    if (meta.DataType == "DATE")
                    {
                        kwField = Infer.Field<SearchDocument>(x => x.Metadata.Suffix(metadataFilterObject.FieldName).Suffix("keyword"));

                        if(meta.FieldOperator == "BETWEEN")
                        {
                            // BETWEEN expects two dates joined by '|', as in
                            // "2020-01-01|2020-12-31". Any other number of parts skips this
                            // comparison through continue.
                            var dateValues = meta.FieldValues.Split('|');
                            if(dateValues.Length != 2)
                            {
                                continue;
                            }
                            var gte = dateValues.ElementAt(0);
                            var lte = dateValues.ElementAt(1);
                            var format = "yyyy-MM-dd";
                            // Both bounds are inclusive and parsed as yyyy-MM-dd. The query name
                            // is built from the field so it can be found in matched_queries.
                            queries.Add(new DateRangeQuery
                            {
                                Name = $"{kwField}_date_query",
                                Field = kwField,
                                GreaterThanOrEqualTo = gte,
                                LessThanOrEqualTo = lte,
                                Format = format,
                            });
                        }
                    }
                    if (meta.DataType == "TEXT")
                    {
                        kwField = Infer.Field<SearchDocument>(x => x.Metadata.Suffix(metadataFilterObject.FieldName).Suffix("keyword"));
                    }
                    // BETWEEN has no case here, so after the date range it reaches default and
                    // adds nothing more.
                    switch (meta.FieldOperator)
                    {
                        case "EQ":
                            queries.Add(new TermQuery
                            {
                                Field = kwField,
                                Value = meta.FieldValues,
                            });
                            break;
                        case "LT":
                            // Term ranges compare values as strings. On a keyword field the order
                            // is lexicographic, so "10" comes before "9".
                            queries.Add(new TermRangeQuery
                            {
                                Field = kwField,
                                LessThan = meta.FieldValues,
                            });
                            break;
                        case "LE":
                            queries.Add(new TermRangeQuery
                            {
                                Field = kwField,
                                LessThanOrEqualTo = meta.FieldValues,
                            });
                            break;
                        case "GT":
                            queries.Add(new TermRangeQuery
                            {
                                Field = kwField,
                                GreaterThan = meta.FieldValues,
                            });
                            break;
                        case "GE":
                            queries.Add(new TermRangeQuery
                            {
                                Field = kwField,
                                GreaterThanOrEqualTo = meta.FieldValues,
                            });
                            break;
                        case "INCLUDE":
                            // INCLUDE always uses the analyzed field without the keyword suffix,
                            // even for DATE or TEXT, and uses the given minimum-should-match.
                            queries.Add(new MatchQuery
                            {
                                Field = Infer.Field<SearchDocument>(x => x.Metadata.Suffix(metadataFilterObject.FieldName)),
                                Query = $"*{meta.FieldValues}*",
                                MinimumShouldMatch = queryMinimumShouldMatch
                            });
                            break;
                        default:
                            break;
                    }
                }
            }

            // If every comparison was skipped, the list is empty and the bool has no clauses.
            if (metadataFilterObject.LinkCombineOperators == "AND")
            {
                return new BoolQuery()
                {
                    Must = queries
                };
            }
            else
            {
                return new BoolQuery()
                {
                    Should = queries
                };
            }
        }
    }
}
