using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using TalsaFen.Client.Pages.Components;
using TalsaFen.Core.Models;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Models.Enums;
using TalsaFen.Core.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TalsaFen.Client.Pages.Components
{

	/// <summary>
	/// Provides functionality to represent widget contents
	/// </summary>
	public class WidgetContainer : ComponentBase
	{
		[Parameter] public List<Widget> Widgets { get; set; }
		[Parameter] public Guid? PublicationId { get; set; }
		public bool needToFilterBasedOnPublication = true;
		/// <summary>
		/// Runs after each render; no additional work is done here
		/// </summary>
		/// <param name="firstRender"> Boolean for the first render </param>
		/// <returns></returns>
		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
		}

		/// <summary>
		/// Init task is used to initiliza the widgets for the different pages 
		/// by accessing the tables of publication
		/// </summary>
		protected override async Task OnInitializedAsync()
		{
			// This local holds the configured publication id and hides the parameter of the same
			// name, so the parameter is reached only through "this.PublicationId" below.
			var PublicationId = _appConfig.GetConfigurationValue<string>("PublicationId");
			var mergedPublication = await _contentRepository.GetMergedPublicationsAsync(PublicationId);
			// Cleared before any widget loads, so ids recorded by an earlier load do not hide this
			// page's items.
			_deplicationService.Reset(); // Reset duplication list on multiple loads

			// A null Guid? formats as an empty string, so this branch runs only when the
			// PublicationId parameter has a value.
			if (!string.IsNullOrEmpty(this.PublicationId.ToString()))
			{
				// Changes the widget objects passed in, so with a PublicationId set, carousels
				// render as single columns and keep that type afterwards.
				Widgets.Where(x => x.WidgetType == "AppArticleCarouselViewModel").ToList().ForEach(x =>
				{
					x.WidgetType = "AppArticleCollectionColumnViewModel";
				});
			}
			// A single large collection is built only when no parameter is set, merged
			// publications exist and there are widgets, every one an article collection.
			if (String.IsNullOrEmpty(this.PublicationId.ToString()) && mergedPublication?.Count() > 0)
			{
				if (Widgets.Any() && Widgets.All(x => x.WidgetType == "ArticleCollectionViewModel"))
				{
					// Must be set before generating, because LoadIssues reads it to decide whether
					// to scope folders by the widget's ParentId.
					needToFilterBasedOnPublication = false;
					await GenerateAllPublicationFragment();
				}
				else
				{
					await GenerateFragment();
				}

			}
			else
			{
				await GenerateFragment();
			}

		}

		/// <summary>
		/// Loads content in widgets based on widget type
		/// </summary>
		/// <param name="widget"> Widget to load the content for </param>
		/// <returns></returns>
		public async Task<List<WidgetContentModel>> LoadContent(Widget widget)
		{
			var Items = new List<WidgetContentModel>();

			// Fetch merged publication details for the current PublicationId
			var mergedPublicationDetails = await _contentRepository.GetMergedPublicationsAsync(_appConfig.PublicationId);

			// Check if merged publications exist and filter for ContentType = 0 (TALRAREN specific content)
			if (mergedPublicationDetails != null && mergedPublicationDetails.Count() > 0)
			{
				// Matches by string form: by the parameter when it has a value, otherwise by the
				// widget's ParentId. No match gives null, which is not 0, so the normal path is
				// taken.
				var isTALRARENPublication = !string.IsNullOrEmpty(PublicationId.ToString())
					? mergedPublicationDetails?.FirstOrDefault(x => x.PublicationId.ToString() == PublicationId.ToString())?.ContentType == 0
					: mergedPublicationDetails?.FirstOrDefault(x => x.PublicationId.ToString() == widget.ParentId)?.ContentType == 0;

				if (isTALRARENPublication)
				{
					return await LoadTALRARENArticles(widget, Items);
				}
			}

			// Load content based on content type
			return _appConfig.GetContentType switch
			{
				ContentTypes.Issues => await LoadIssues(widget, Items),
				_ => await LoadArticles(widget, Items)
			};
		}

		// Method to load articles for non-TALRAREN content
		private async Task<List<WidgetContentModel>> LoadArticles(Widget widget, List<WidgetContentModel> Items)
		{
			// Ids already shown are passed in so the repository leaves them out. A null result
			// becomes an empty list.
			List<Article>? articles = await _contentRepository.GetArticlesByWidgetIdAsync(
				widget.Filter,
				widget.Take,
				_deplicationService.DuplicateItems,
				true
			) ?? new List<Article>();

			if (articles.Count < 1)
			{
				return new List<WidgetContentModel>();
			}

			articles = articles
				.OrderBy(x => x.Level)
				.ThenBy(x => x.Order)
				.ToList();

			// Ids are recorded before image lookup, so an article dropped below for lacking an
			// image location is still hidden from later widgets.
			_deplicationService.UpdateDuplicationList(articles.Select(x => x.Id));

			articles = articles.Where(x => x.PublishedDate > DateTime.MinValue).ToList();

			foreach (var article in articles)
			{
				// Articles whose image has no Location produce no item.
				var image = await _contentRepository.GetImageLocationByIdAsync(article.ImageId) ?? new Image();

				if (image is not null && image.Location is not null)
				{
					// Locations that contain none of the known hosts are treated as relative, e.g.
					// "/media/a.jpg" becomes ReptileCMSDomain + "/media/a.jpg". Contains matches a
					// host anywhere in the string.
					string fullPath;

					// Check if the prefix "ReptileCMSDomain" needs to be added or not
					if (!image.Location.Contains("https://imagestore.cms.example") &&
						!image.Location.Contains("https://app.cms.example/") &&
						!image.Location.Contains("https://admin.cms.example/") &&
						!image.Location.Contains("https://static.newsportal.example/"))
					{
						// Add ReptileCMSDomain prefix if none of the URLs match
						fullPath = _appConfig.ReptileCMSDomain + image.Location;
					}
					else
					{
						// Use the image location directly if any of the URLs match
						fullPath = image.Location;
					}

					Items.Add(new WidgetContentModel
					{
						ArticleId = article.Id,
						ArticleSummary = article.Summary,
						ArticleName = article.Name,
						ImageSource = fullPath,
						IsDownloaded = true
					});
				}

			}
			

			return Items;
		}

		// Method to load TALRAREN-specific articles
		private async Task<List<WidgetContentModel>> LoadTALRARENArticles(Widget widget, List<WidgetContentModel> Items)
		{
			// Uses a fixed parent filter instead of widget.Filter. Take and the duplicate list
			// still apply.
			List<Article>? articles = await _contentRepository.GetArticlesByWidgetIdAsync(
				$"a.ParentId in ('f93f3056-4d19-4fa4-a890-45c53af93bc1')",
				widget.Take,
				_deplicationService.DuplicateItems,
				true
			) ?? new List<Article>();

			if (articles.Count < 1)
			{
				return new List<WidgetContentModel>();
			}

			articles = articles
				.OrderBy(x => x.Level)
				.ThenBy(x => x.Order)
				.ToList();

			_deplicationService.UpdateDuplicationList(articles.Select(x => x.Id));

			articles = articles.Where(x => x.PublishedDate > DateTime.MinValue).ToList();

			foreach (var article in articles)
			{
				var image = await _contentRepository.GetImageLocationByIdAsync(article.ImageId) ?? new Image();

				if (image is not null && image.Location is not null)
				{
					string fullPath;

					// Check if the prefix "ReptileCMSDomain" needs to be added or not
					if (!image.Location.Contains("https://imagestore.cms.example") &&
						!image.Location.Contains("https://app.cms.example/") &&
						!image.Location.Contains("https://admin.cms.example/") &&
						!image.Location.Contains("https://static.newsportal.example/"))
					{
						// Add ReptileCMSDomain prefix if none of the URLs match
						fullPath = _appConfig.ReptileCMSDomain + image.Location;
					}
					else
					{
						// Use the image location directly if any of the URLs match
						fullPath = image.Location;
					}

					Items.Add(new WidgetContentModel
					{
						ArticleId = article.Id,
						ArticleSummary = article.Summary,
						ArticleName = article.Name,
						ImageSource = fullPath,
						IsDownloaded = true
					});
				}

			}

			return Items;
		}

		// Method to load issues based on publication ID and filters
		private async Task<List<WidgetContentModel>> LoadIssues(Widget widget, List<WidgetContentModel> Items)
		{
			Guid? refinedPublicationId = this.PublicationId;

			// A widget's linked publication takes priority over the page parameter.
			if (widget.LinkedPublicationId.HasValue)
			{
				refinedPublicationId = widget.LinkedPublicationId;
			}

			List<Folder> masterFolders;

			// With no publication id, folders are scoped by the widget's ParentId unless the
			// all-publications view cleared needToFilterBasedOnPublication.
			if (string.IsNullOrEmpty(refinedPublicationId.ToString()))
			{
				if (needToFilterBasedOnPublication)
				{
					masterFolders = await _contentRepository.GetAllMasterFoldersAsync(widget.ParentId, widget.SkipIssues, widget.Take)
						?? new List<Folder>();
				}
				else
				{
					masterFolders = await _contentRepository.GetAllMasterFoldersAsync(widget.SkipIssues, widget.Take)
						?? new List<Folder>();
				}

			}

			else
			{
				masterFolders = await _contentRepository.GetAllMasterFoldersAsync(refinedPublicationId.ToString(), widget.SkipIssues, widget.Take)
					?? new List<Folder>();
			}

			// Process and return issues as WidgetContentModel
			foreach (var issue in masterFolders.DistinctBy(x => x.Id))
			{
				var image = await _contentRepository.GetImageLocationByIdAsync(issue.ImageId) ?? new Image();

				if (image is not null && image.Location is not null)
				{
					string fullPath;

					// Check if the prefix "ReptileCMSDomain" needs to be added or not
					if (!image.Location.Contains("https://imagestore.cms.example") &&
						!image.Location.Contains("https://app.cms.example/") &&
						!image.Location.Contains("https://admin.cms.example/") &&
						!image.Location.Contains("https://static.newsportal.example/"))
					{
						// Add ReptileCMSDomain prefix if none of the URLs match
						fullPath = _appConfig.ReptileCMSDomain + image.Location;
					}
					else
					{
						// Use the image location directly if any of the URLs match
						fullPath = image.Location;
					}

					// Unlike articles, issues carry their own downloaded state.
					Items.Add(new WidgetContentModel
					{
						WidgetId = widget.Id,
						ArticleId = issue.Id,
						ArticleSummary = issue.Subtitle,
						ArticleName = issue.Name,
						ImageSource = fullPath,
						IsDownloaded = issue.IsDownloaded
					});
				}

			}
			

			return Items;
		}


		/// <summary>
		/// Stays null until generation runs. Until then an empty div is rendered.
		/// </summary>
		RenderFragment? renderFragment;

		/// <summary>
		/// Renders the generated widget fragments
		/// </summary>
		/// <param name="builder">Render tree builder </param>

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			if (renderFragment != null)
			{
				builder.OpenElement(0, "div");
				builder.AddAttribute(1, "id", "template-carousel-1");
				builder.AddAttribute(2, "class", "template-carousel");
				builder.AddContent(3, renderFragment);
				builder.CloseElement();
			}
			else
			{
				builder.AddMarkupContent(4, "<div></div>");
			}
		}

		// Method to generate fragments for widgets
		private async Task GenerateAllPublicationFragment()
		{

			renderFragment = null;

			// Load content for new widget and assign to fragments
			var items = await LoadContent(Widgets.FirstOrDefault());

			// Adding to a null delegate yields just this handler.
			renderFragment += (builder) =>
			{
				builder.OpenComponent<LargeCollectionWidget>(5);
				// This widget receives the whole widget list as well as the first widget, whose
				// content was loaded above.
				builder.AddComponentParameter(6, "Widgets", Widgets);
				builder.AddComponentParameter(7, "Widget", Widgets.FirstOrDefault());
				builder.AddComponentParameter(8, "Items", items);
				builder.CloseComponent();
			};

			await InvokeAsync(StateHasChanged);


		}

		// Method to generate fragments for widgets
		private async Task GenerateFragment()
		{

			// Cleared so a repeated load does not append its fragments to the previous ones.
			renderFragment = null;

			// A null widget list renders nothing.
			foreach (var widget in Widgets ?? new List<Widget>())
			{
				if (widget.WidgetType == "AppRichTextViewModel")
				{
					// Rich text needs no loaded content.
					renderFragment += (builder) =>
					{
						builder.OpenComponent<RichTextWidget>(9);
						builder.AddComponentParameter(10, "Widget", widget);
						builder.CloseComponent();
					};
				}

				else if (widget.WidgetType == "TopStoryViewModel")
				{
					// Load content for new widget and assign to fragments
					var items = await LoadContent(widget);

					renderFragment += (builder) =>
					{
						builder.OpenComponent<TopStoryWidget>(11);
						builder.AddComponentParameter(12, "Widget", widget);
						// Only the first item is shown. It is null when nothing was loaded.
						builder.AddComponentParameter(13, "Item", items.FirstOrDefault());
						builder.CloseComponent();
					};


				}

				else if (widget.WidgetType == "ArticleCollectionTwoItemsViewModel")
				{
					// Load content for new widget and assign to fragments
					var items = await LoadContent(widget);

					renderFragment += (builder) =>
					{
						builder.OpenComponent<TwoColumnWidget>(14);
						builder.AddComponentParameter(15, "Widget", widget);
						builder.AddComponentParameter(16, "Items", items);
						builder.CloseComponent();
					};

				}


				else if (widget.WidgetType == "AppArticleCollectionColumnViewModel")
				{
					// Load content for new widget and assign to fragments
					var items = await LoadContent(widget);

					renderFragment += (builder) =>
					{
						builder.OpenComponent<SingleColumnWidget>(17);
						builder.AddComponentParameter(18, "Widget", widget);
						builder.AddComponentParameter(19, "Items", items);
						builder.CloseComponent();
					};


				}

				else if (widget.WidgetType == "AppArticleCarouselViewModel")
				{
					// Load content for new widget and assign to fragments
					var items = await LoadContent(widget);

					renderFragment += (builder) =>
					{
						builder.OpenComponent<SmallCarouselWidget>(20);
						builder.AddComponentParameter(21, "Widget", widget);
						builder.AddComponentParameter(22, "Items", items);
						builder.CloseComponent();
					};


				}

				else if (widget.WidgetType == "AppArticleCarouselSimpleViewModel")
				{
					// Load content for new widget and assign to fragments
					var items = await LoadContent(widget);

					renderFragment += (builder) =>
					{
						builder.OpenComponent<LargeCarouselWidget>(23);
						builder.AddComponentParameter(24, "Widget", widget);
						builder.AddComponentParameter(25, "Items", items);
						builder.CloseComponent();
					};


				}

				else if (widget.WidgetType == "ArticleCollectionViewModel")
				{
					// Load content for new widget and assign to fragments
					var items = await LoadContent(widget);

					renderFragment += (builder) =>
					{
						builder.OpenComponent<LargeCollectionWidget>(26);
						builder.AddComponentParameter(27, "Widget", widget);
						builder.AddComponentParameter(28, "Items", items);
						builder.CloseComponent();
					};


				}

				else if (widget.WidgetType == "AppButtonViewModel")
				{
					var items = await LoadContent(widget);

					renderFragment += (builder) =>
					{
						builder.OpenComponent<ButtonWidget>(29);
						builder.AddComponentParameter(30, "Widget", widget);
						builder.AddComponentParameter(31, "Items", items);
						builder.CloseComponent();
					};


				}

				else if (widget.WidgetType == "AppImageViewModel")
				{
					var items = await LoadContent(widget);

					renderFragment += (builder) =>
					{
						builder.OpenComponent<ImageWidget>(32);
						builder.AddComponentParameter(33, "Widget", widget);
						builder.AddComponentParameter(34, "Items", items);
						builder.CloseComponent();
					};

				}

				// Rerenders after each widget, unknown types included, so the page fills in as
				// content loads, in widget order.
				await InvokeAsync(StateHasChanged);

			}

		}

		#region Dependency Injection

		[Inject] private IDeduplicationService _deplicationService { get; set; }
		[Inject] private IAppConfig _appConfig { get; set; }
		[Inject] private IContentRepository _contentRepository { get; set; }

		#endregion



	}
}
