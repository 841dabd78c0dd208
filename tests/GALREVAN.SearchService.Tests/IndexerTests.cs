/*
 * Checks that DefaultGlobalSearchIndexer passes the application id to each ISearchIndexer it is
 * given, logging one that throws at Error level with its exception.
 */
using GALREVAN.SearchService.Business;
using Microsoft.Extensions.Logging;

namespace GALREVAN.SearchService.Tests;

public class IndexerTests
{
    private class RecordingIndexer : ISearchIndexer
    {
        public List<string> Indexed { get; } = new();

        public Task Index(string applicationId)
        {
            Indexed.Add(applicationId);
            return Task.CompletedTask;
        }
    }

    private class FailingIndexer : ISearchIndexer
    {
        /// <summary>
        /// Throws from the call itself, not through a faulted task.
        /// </summary>
        public Task Index(string applicationId) => throw new InvalidOperationException("down");
    }

    [Fact]
    public async Task GlobalIndexer_LogsFailingIndexerAndRunsTheOthers()
    {
        var recording = new RecordingIndexer();
        var logger = new ListLogger<DefaultGlobalSearchIndexer>();

        // The failing indexer comes first, so the recorded call shows the loop goes on after a
        // failure.
        await new DefaultGlobalSearchIndexer(new ISearchIndexer[] { new FailingIndexer(), recording }, logger).Index("app");

        Assert.Equal(new[] { "app" }, recording.Indexed);
        var entry = Assert.Single(logger.Entries);
        Assert.Equal(LogLevel.Error, entry.Level);
        Assert.IsType<InvalidOperationException>(entry.Exception);
    }
}
