global using SearchDocumentResponseModel = GALREVAN.SearchService.Entities.SearchDocument;
