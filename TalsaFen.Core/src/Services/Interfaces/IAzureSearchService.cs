/*
 * Azure OpenAI search contract: semantic and chat queries both return SearchResultModel, and
 * ChatQueryConfiguration returns chat options synchronously.
 */
using Azure.AI.OpenAI;
using TalsaFen.Core.Models.AI_Search;

namespace TalsaFen.Core.Services.Interfaces;

public interface IAzureSearchService
{
    OpenAIClient OpenAIClient { get; set; }
    Task<SearchResultModel> SemanticQuery(string searchText);
    Task<SearchResultModel> ChatQuery(string searchText);
    ChatCompletionsOptions ChatQueryConfiguration(string searchText);
}
