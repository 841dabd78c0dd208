/*
 * Runs each injected search indexer for one application in turn, awaiting each before starting the
 * next. An exception from one indexer is logged with that indexer's runtime type and then
 * swallowed, so the remaining indexers still run and the returned task does not fault because of
 * it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace GALREVAN.SearchService.Business
{
    public class DefaultGlobalSearchIndexer : IGlobalSearchIndexer
    {
        private readonly IEnumerable<ISearchIndexer> _searchIndexers;
        private readonly ILogger<DefaultGlobalSearchIndexer> _logger;

        public DefaultGlobalSearchIndexer(
            IEnumerable<ISearchIndexer> searchIndexers,
            ILogger<DefaultGlobalSearchIndexer> logger
        )
        {
            _searchIndexers = searchIndexers;
            _logger = logger;
        }

        public async Task Index(string applicationId)
        {
            // Indexers run in the enumeration order of the injected collection.
            foreach (var searchIndexer in _searchIndexers)
            {
                try
                {
                    await searchIndexer.Index(applicationId);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, $"Type {searchIndexer.GetType()} index error");
                }
            }
        }
    }
}
