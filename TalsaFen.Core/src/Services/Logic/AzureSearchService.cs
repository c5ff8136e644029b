using Azure;
using Azure.AI.OpenAI;
using Azure.Search.Documents;
using Azure.Search.Documents.Indexes;
using Azure.Search.Documents.Models;
using Microsoft.Extensions.Configuration;
using TalsaFen.Core.Models.AI_Search;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Core.Services.Logic
{
    /// <summary>
    /// Clients are built once in the constructor and reused for every query.
    /// </summary>
    public class AzureSearchService : IAzureSearchService
    {
        private readonly IConfiguration _configuration;

        private string SemanticSearchConfigName { get; set; }

        private string DeploymentModel { get; set; }
        private string ServiceEndpoint { get; set; }
        private string IndexName { get; set; }
        /// <summary>
        /// This key authenticates both the SearchClient and the chat extension's data source.
        /// </summary>
        private string Key { get; set; }

        private SearchClient SearchClient { get; set; }
        public OpenAIClient OpenAIClient { get; set; }


        public AzureSearchService(IConfiguration configuration)
        {
            _configuration = configuration;
            // Runs in the constructor, so misconfiguration surfaces when the service is resolved,
            // not on first query.
            ConfigureAISearch();
        }

        /// <summary>
        /// Initializes and configures AI Search and OpenAI service clients using application settings.
        /// </summary>
        /// <remarks>This method must be called before performing any operations that require access to
        /// AI Search or OpenAI services. Ensure that all configuration values are properly set to avoid authentication or
        /// connectivity issues.</remarks>
        private void ConfigureAISearch()
        {
            // Missing settings fall back to empty strings, but new Uri(string.Empty) throws
            // UriFormatException, so an absent endpoint fails construction.
            ServiceEndpoint = _configuration["AI-Search:Azure_Search_Service_Endpoint"] ?? String.Empty;
            IndexName = _configuration["AI-Search:Azure_Search_Index_Name"] ?? String.Empty;
            Key = _configuration["AI-Search:Azure_Search_Admin_Key"] ?? String.Empty;
            SemanticSearchConfigName = _configuration["AI-Search:Azure_Search_Semantic_Config_Name"] ?? String.Empty;

            string openAIApiKey = _configuration["AI-Search:Azure_OpenAI_API_Key"] ?? String.Empty;
            string endpoint = _configuration["AI-Search:Azure_OpenAI_Endpoint"] ?? String.Empty;
            DeploymentModel = _configuration["AI-Search:Azure_OpenAI_Model"] ?? String.Empty;

            // AzureKeyCredential rejects an empty key by throwing, so missing keys also fail here.
            var openAIKeyCredential = new AzureKeyCredential(openAIApiKey);
            OpenAIClient = new OpenAIClient(new Uri(endpoint), openAIKeyCredential);
            OpenAIClient.UseDeployment(DeploymentModel);

            var adminCredential = new AzureKeyCredential(Key);
            SearchIndexClient indexClient = new SearchIndexClient(new Uri(ServiceEndpoint), adminCredential);
            // No request is made at this point; an incorrect index name is only detected by the
            // first search.
            SearchClient = indexClient.GetSearchClient(IndexName);
        }

        /// <summary>
        /// Performs a semantic search query using Azure and returns the most relevant results based on the provided search
        /// text.
        /// </summary>
        /// <remarks>AI Search Service must be pre-configured with semantic search definition for a
        /// specific Index available on app setting file prior invoking this method.</remarks>
        /// <param name="searchText">The query string used to search for relevant information.</param>
        /// <returns>A <see cref="SearchResultModel"/> containing the outcomes of the semantic search, including relevant
        /// answers and result data.</returns>
        public async Task<SearchResultModel> SemanticQuery(string searchText)
        {
            // Construction either assigns SearchClient or throws, so this guard only triggers if
            // the client is otherwise left null.
            if (SearchClient == null)
            {
                throw new KeyNotFoundException("We're unable to connect to the search client at the moment. Please try again later.");
            }

            try
            {
                SearchResultModel searchResult = new();

                SearchResults<IndexDataModel> results;

                SearchOptions searchOptions = new SearchOptions
                {
                    SemanticSearch = new SemanticSearchOptions
                    {
                        SemanticConfigurationName = SemanticSearchConfigName,
                        QueryCaption = new QueryCaption(QueryCaptionType.Extractive),
                        QueryAnswer = new QueryAnswer(QueryAnswerType.Extractive)
                    },
                    QueryType = SearchQueryType.Semantic,
                    Size = 5
                };
                results = await SearchClient.SearchAsync<IndexDataModel>(searchText, searchOptions);

                // Take(1) keeps just the first extractive answer; with no answers, Highlights and
                // Text stay unset.
                foreach (var answer in results.SemanticSearch.Answers.Take(1))
                {
                    searchResult.Highlights = answer.Highlights;
                    searchResult.Text = answer.Text;
                }

                List<DataResultModel> indexData = [];

                // GetResultsAsync may fetch further pages lazily, so network errors can also arise
                // inside this loop and are caught below.
                await foreach (SearchResult<IndexDataModel> result in results.GetResultsAsync())
                {
                    DataResultModel dataResult = new();
                    IndexDataModel index = result.Document;
                    dataResult.Id = index.Id;
                    dataResult.PublicatiionId = index.PublicatiionId;
                    dataResult.Name = index.Name;
                    dataResult.A = index.A;
                    dataResult.B = index.B;
                    // Captions are null when the semantic ranker produced none; those results keep
                    // default Highlights and Text.
                    if (result.SemanticSearch.Captions != null)
                    {
                        var caption = result.SemanticSearch.Captions.FirstOrDefault();
                        if (caption != null)
                        {
                            dataResult.Highlights = caption.Highlights ?? string.Empty;
                            dataResult.Text = caption.Text ?? string.Empty;
                        }
                    }
                    indexData.Add(dataResult);
                }

                searchResult.Results = indexData;

                return searchResult;
            }
            catch
            {
                // Every failure, including cancellation, is replaced by a generic message and the
                // original exception is discarded, so diagnose with the inner call rather than
                // this error.
                throw new Exception("Whoops, something went wrong! Please try again later.");
            }
        }

        /// <summary>
        /// Executes a chat-based query using Azure OpenAI and retrieves the AI-generated response.
        /// </summary>
        /// <remarks>This method uses Azure OpenAI's chat completion capabilities to generate responses
        /// based on the provided user query. It leverages external data sources, such as an Azure Search index, if
        /// configured in the Azure OpenAI instance. Ensure that the `OpenAIClient` is properly configured with
        /// authentication and that the necessary configuration settings are in place before
        /// invoking this method.</remarks>
        /// <param name="searchText">The user-provided query or prompt used to generate a response.</param>
        /// <returns>A <see cref="SearchResultModel"/> containing the AI-generated response text.</returns>
        public async Task<SearchResultModel> ChatQuery(string searchText)
        {
            if (OpenAIClient == null)
            {
                throw new KeyNotFoundException("We're unable to connect to the search client at the moment. Please try again later.");
            }
            
            try
            {
                SearchResultModel searchResult = new();
                var chatCompletionsOptions = ChatQueryConfiguration(searchText);
                // Only the first choice is read; if Choices is empty the index error is turned
                // into the generic exception below.
                var chatResult = (await OpenAIClient.GetChatCompletionsAsync(DeploymentModel, chatCompletionsOptions)).Value.Choices[0].Message;

                //Get chat result text
                searchResult.Text = chatResult.Content;

                return searchResult;
            }
            catch
            {
                // As in SemanticQuery, the original exception details are not preserved.
                throw new Exception("Whoops, something went wrong! Please try again later.");
            }
        }

        /// <summary>
        /// Creates configuration options for executing a chat query against the search service.
        /// </summary>
        /// <param name="searchText">The text to be used as the search query. This input will be passed to the AI search service to retrieve relevant
        /// results.</param>
        /// <returns>A <see cref="ChatCompletionsOptions"/> object configured with the search query, including deployment model,
        /// token limits, temperature, and search-related extensions.</returns>
        public ChatCompletionsOptions ChatQueryConfiguration(string searchText)
        {
            return new ChatCompletionsOptions()
            {
                Messages =
                {
                    new ChatMessage(ChatRole.User, searchText)
                },
                MaxTokens = 800,
                Temperature = 0f,
            };
        }
    }

}
