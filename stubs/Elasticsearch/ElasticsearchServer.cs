// Stand-in for an Elasticsearch 7 server: documents in memory, answering the calls that NEST 7.17.5 makes for this library.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace ElasticsearchStandIn;

public class ElasticsearchServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly Dictionary<string, OrderedDictionary<string, JsonObject>> _indices = new();

    public ElasticsearchServer(int port)
    {
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
    }

    public void Start()
    {
        _listener.Start();
        _ = Task.Run(Serve);
    }

    public void Dispose()
    {
        _listener.Close();
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }
            Handle(context);
        }
    }

    private void Handle(HttpListenerContext context)
    {
        var request = context.Request;
        var body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
        var path = request.Url!.AbsolutePath.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
        int status;
        JsonNode? answer;
        try
        {
            (status, answer) = (request.HttpMethod, path) switch
            {
                ("GET", []) => (200, Root()),
                ("HEAD", []) => (200, null),
                ("HEAD", [var index]) => (_indices.ContainsKey(index) ? 200 : 404, null),
                ("PUT", [var index]) => CreateIndex(index),
                ("POST", ["_bulk"]) => Bulk(body),
                ("DELETE", [var index, "_doc", var id]) => Delete(index, id),
                ("POST", [var index, "_search"]) => Search(index, Parse(body)),
                ("POST", [var index, "_delete_by_query"]) => DeleteByQuery(index, Parse(body)),
                _ => Error(400, "illegal_argument_exception", $"no handler for {request.HttpMethod} {request.Url.AbsolutePath}"),
            };
        }
        catch (Exception e)
        {
            (status, answer) = Error(400, "parsing_exception", e.Message);
        }

        var response = context.Response;
        response.StatusCode = status;
        response.Headers["X-Elastic-Product"] = "Elasticsearch";
        response.ContentType = "application/json; charset=UTF-8";
        var bytes = request.HttpMethod == "HEAD" || answer is null ? Array.Empty<byte>() : Encoding.UTF8.GetBytes(answer.ToJsonString());
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes);
        response.Close();
    }

    private static JsonObject Parse(string body)
    {
        return string.IsNullOrWhiteSpace(body) ? new JsonObject() : JsonNode.Parse(body)!.AsObject();
    }

    private static JsonObject Root()
    {
        return new JsonObject
        {
            ["name"] = "stand-in",
            ["cluster_name"] = "elasticsearch-stand-in",
            ["version"] = new JsonObject { ["number"] = "7.17.5", ["build_flavor"] = "default" },
            ["tagline"] = "You Know, for Search",
        };
    }

    private static (int, JsonNode) Error(int status, string type, string reason)
    {
        var cause = new JsonObject { ["type"] = type, ["reason"] = reason };
        return (status, new JsonObject
        {
            ["error"] = new JsonObject { ["root_cause"] = new JsonArray(cause.DeepClone()), ["type"] = type, ["reason"] = reason },
            ["status"] = status,
        });
    }

    private (int, JsonNode) CreateIndex(string index)
    {
        if (_indices.ContainsKey(index))
            return Error(400, "resource_already_exists_exception", $"index [{index}] already exists");
        // The request body is ignored here, so mappings and settings sent when the index is
        // created have no effect, unlike Elasticsearch, which applies them.
        _indices[index] = new OrderedDictionary<string, JsonObject>();
        return (200, new JsonObject { ["acknowledged"] = true, ["shards_acknowledged"] = true, ["index"] = index });
    }

    private (int, JsonNode) Bulk(string body)
    {
        var lines = body.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var items = new JsonArray();
        for (var i = 0; i < lines.Length; i++)
        {
            var (action, meta) = Single(JsonNode.Parse(lines[i])!.AsObject());
            var index = (string)meta!["_index"]!;
            var id = (string)meta["_id"]!;
            if (!_indices.TryGetValue(index, out var documents))
                _indices[index] = documents = new OrderedDictionary<string, JsonObject>();

            int status;
            string result;
            // Only index and delete are handled. Create and update, which Elasticsearch accepts,
            // throw here and turn the whole request into a 400 error. Every item also reports
            // _version 1 and errors is always false, whereas Elasticsearch increments versions.
            if (action == "index")
            {
                status = documents.ContainsKey(id) ? 200 : 201;
                result = status == 200 ? "updated" : "created";
                // The document can be searched at once, whereas Elasticsearch shows newly indexed
                // documents to search only after a refresh.
                documents[id] = JsonNode.Parse(lines[++i])!.AsObject();
            }
            else if (action == "delete")
            {
                status = documents.Remove(id) ? 200 : 404;
                result = status == 200 ? "deleted" : "not_found";
            }
            else
            {
                throw new NotSupportedException($"bulk action [{action}]");
            }
            items.Add(new JsonObject
            {
                [action] = new JsonObject { ["_index"] = index, ["_type"] = "_doc", ["_id"] = id, ["_version"] = 1, ["result"] = result, ["status"] = status },
            });
        }
        return (200, new JsonObject { ["took"] = 0, ["errors"] = false, ["items"] = items });
    }

    private (int, JsonNode) Delete(string index, string id)
    {
        if (!_indices.TryGetValue(index, out var documents))
            return IndexNotFound(index);
        var found = documents.Remove(id);
        return (found ? 200 : 404, new JsonObject
        {
            ["_index"] = index, ["_type"] = "_doc", ["_id"] = id, ["_version"] = 1, ["result"] = found ? "deleted" : "not_found",
        });
    }

    private (int, JsonNode) Search(string index, JsonObject body)
    {
        if (!_indices.TryGetValue(index, out var documents))
            return IndexNotFound(index);
        var matches = Matching(documents, body["query"]).OrderByDescending(x => x.Score).ToList();
        var from = (int?)body["from"] ?? 0;
        var size = (int?)body["size"] ?? 10;
        var hits = new JsonArray();
        foreach (var (id, score) in matches.Skip(from).Take(size))
        {
            hits.Add(new JsonObject
            {
                ["_index"] = index, ["_type"] = "_doc", ["_id"] = id, ["_score"] = score, ["_source"] = documents[id].DeepClone(),
            });
        }
        return (200, new JsonObject
        {
            ["took"] = 0,
            ["timed_out"] = false,
            ["_shards"] = new JsonObject { ["total"] = 1, ["successful"] = 1, ["skipped"] = 0, ["failed"] = 0 },
            ["hits"] = new JsonObject
            {
                ["total"] = new JsonObject { ["value"] = matches.Count, ["relation"] = "eq" },
                ["max_score"] = matches.Count > 0 ? matches[0].Score : null,
                ["hits"] = hits,
            },
        });
    }

    private (int, JsonNode) DeleteByQuery(string index, JsonObject body)
    {
        if (!_indices.TryGetValue(index, out var documents))
            return IndexNotFound(index);
        var matches = Matching(documents, body["query"]);
        foreach (var (id, _) in matches)
            documents.Remove(id);
        return (200, new JsonObject
        {
            ["took"] = 0, ["timed_out"] = false, ["total"] = matches.Count, ["deleted"] = matches.Count, ["failures"] = new JsonArray(),
        });
    }

    private static (int, JsonNode) IndexNotFound(string index)
    {
        return Error(404, "index_not_found_exception", $"no such index [{index}]");
    }

    private static List<(string Id, double Score)> Matching(OrderedDictionary<string, JsonObject> documents, JsonNode? query)
    {
        var matches = new List<(string, double)>();
        foreach (var (id, source) in documents)
        {
            if (Score(query, source) is double score)
                matches.Add((id, score));
        }
        return matches;
    }

    private static double? Score(JsonNode? query, JsonObject source)
    {
        if (query is null)
            return 1;
        var (type, body) = Single(query.AsObject());
        switch (type)
        {
            case "match_all":
                return 1;
            case "bool":
                double total = 0;
                // Only must clauses are read. The should, filter and must_not clauses, which
                // Elasticsearch honours, are ignored here.
                var must = body!["must"];
                foreach (var clause in must is JsonArray array ? array.ToList() : new List<JsonNode?> { must })
                {
                    if (clause is null)
                        continue;
                    if (Score(clause, source) is not double score)
                        return null;
                    total += score;
                }
                return total;
            case "term":
            {
                var (field, value) = Single(body!.AsObject());
                var expected = (value as JsonObject)?["value"] ?? value;
                var actual = Lookup(source, field.EndsWith(".keyword") ? field[..^".keyword".Length] : field);
                return actual is JsonValue && actual.ToString() == expected?.ToString() ? 1 : null;
            }
            case "match":
            {
                var (field, value) = Single(body!.AsObject());
                var text = ((value as JsonObject)?["query"] ?? value)?.ToString() ?? string.Empty;
                // Scores by how many distinct lowercase words the query text and the field share.
                // For example, "Red fox" against "the red hen" gives 1. Elasticsearch instead
                // ranks with its own relevance scoring and analyzers.
                var shared = Words(text).Intersect(Words(Lookup(source, field)?.ToString() ?? string.Empty)).Count();
                return shared > 0 ? shared : null;
            }
            default:
                throw new NotSupportedException($"unknown query [{type}]");
        }
    }

    private static (string, JsonNode?) Single(JsonObject node)
    {
        var property = node.Single();
        return (property.Key, property.Value);
    }

    private static JsonNode? Lookup(JsonObject source, string field)
    {
        JsonNode? node = source;
        foreach (var name in field.Split('.'))
            node = (node as JsonObject)?[name];
        return node;
    }

    private static IEnumerable<string> Words(string text)
    {
        return Regex.Split(text.ToLowerInvariant(), @"[^\p{L}\p{N}]+").Where(x => x.Length > 0).Distinct();
    }
}
