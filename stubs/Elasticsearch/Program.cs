// Stand-in for an Elasticsearch 7 server: dotnet run --project stubs/Elasticsearch -- http://127.0.0.1:9200/
using ElasticsearchStandIn;

var url = new Uri(args.Length > 0 ? args[0] : "http://127.0.0.1:9200/");
using var server = new ElasticsearchServer(url.Port);
server.Start();
Console.WriteLine($"Elasticsearch stand-in listening on http://127.0.0.1:{url.Port}/ (Ctrl+C to stop)");
await Task.Delay(Timeout.Infinite);
