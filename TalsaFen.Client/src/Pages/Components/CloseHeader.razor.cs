/*
 * Renders the close bar that sits at the top of a full-screen page and decides where the close
 * button goes. OnInitializedAsync hides the regular header through JavaScript. It then uses
 * previousNavigationPage to pick the close icon, the text color and whether a delete icon is
 * shown. BuildRenderTree draws the bar from those values. HandleClick, DeleteBookmark and
 * NavigateBackToPage send the user back. A CurrentUri in the shared GlobalModel takes precedence
 * over every route worked out from the parameters.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Microsoft.Maui.Controls;
using TalsaFen.Core.Languages;
using TalsaFen.Core.Models.AppStructure;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Client.Pages.Components
{
    public class CloseHeader : ComponentBase
    {
        #region

        /// <summary>
        /// Name of the page the user came from; it picks the icons, colors, header class and close
        /// target, and most checks lowercase it, so it must be non-null.
        /// </summary>
        [Parameter]
        public string previousNavigationPage { get; set; }

        [Parameter]
        public string ScreenType { get; set; }

        [Parameter]
        public string ArticleId { get; set; }

        [Parameter]
        public string ParentId { get; set; }

        [Parameter]
        public string SectionId { get; set; }

        [Parameter]
        public string HeaderDesc { get; set; }

        [Parameter]
        public string FromArticle { get; set; }

        /// <summary>
        /// Read only when previousNavigationPage is "Gallery-Carousel"; "true" in any case chooses
        /// the bookmark carousel over the content carousel, and a null value there makes ToLower
        /// throw.
        /// </summary>
        [Parameter]
        public string IsBookmarkCarousal { get; set; }

        /// <summary>
        /// True only for an exact, case-sensitive "editBookmark"; it shows the delete icon and
        /// sends close through NavigateBackToPage.
        /// </summary>
        private bool isForEditBookmark { get; set; }

        /// <summary>
        /// Shared app state; a non-empty CurrentUri overrides every other close target.
        /// </summary>
        [Inject]
        GlobalModel _global { get; set; }

        [Inject]
        IStringLocalizer<Language> _myResource { get; set; }

        [Inject]
        IAppConfig _appConfig { get; set; }

        [Inject]
        IConfiguration _configuration { get; set; }

        [Inject]
        IJSRuntime _jsRuntime { get; set; }

        [Inject]
        IContentRepository _contentRepository { get; set; }

        [Inject]
        NavigationManager _navigationManager { get; set; }
        private bool changeHeaderForBookmark { get; set; }
        private string bgColor { get; set; }
        private string fontColor { get; set; }
        private string closeImg { get; set; }
        private bool isDarkTheme { get; set; }
        private string deleteIcon { get; set; }
        private string headerTextColor { get; set; }
        #endregion

        /// <summary>
        /// Emits a div whose class comes from GetHeaderBgColor, a close button wired to HandleClick
        /// with the icon and localized label, the HeaderDesc title, and, only in edit-bookmark
        /// mode, a delete icon wired to DeleteBookmark.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", GetHeaderBgColor() + " close-header-container");

            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "class", "close-section");
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
            builder.OpenElement(5, "img");
            builder.AddAttribute(6, "class", "close-header-icon");
            builder.AddAttribute(7, "src", closeImg);
            builder.CloseElement();
            builder.AddMarkupContent(8, " ");
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "close-text");
            builder.AddAttribute(11, "style", "color: " + headerTextColor);
            builder.AddContent(12, _myResource["Lbl_CloseSmall"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(13, " ");
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "close-header-text boldtext");
            builder.AddContent(16, HeaderDesc);
            builder.CloseElement();

            if (isForEditBookmark)
            {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "delete-bookmark");
                builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteBookmark));
                builder.OpenElement(20, "img");
                builder.AddAttribute(21, "class", "delete-bookmark-icon");
                builder.AddAttribute(22, "src", deleteIcon);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// The regular header is hidden before any asset is chosen; the home fallback in
        /// HandleClick calls showHeaderIfMissing to bring it back.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await _jsRuntime.InvokeVoidAsync("hideHeader");

            isForEditBookmark = previousNavigationPage == "editBookmark";
            
            changeHeaderForBookmark = previousNavigationPage.ToLower() == "editBookmark".ToLower()
            || previousNavigationPage.ToLower() == "Bookmarks".ToLower()
            || previousNavigationPage.ToLower() == "bookmarkcarousal".ToLower();

            isDarkTheme = _appConfig.IsDarkTheme;


            // The login page reads its own close icon and text color from configuration; every
            // other page uses the shared CloseIcon and HeaderFontColor.
            if (previousNavigationPage.ToLower() == "ClientLogin".ToLower())
            {
                closeImg = _appConfig.GetConfigurationValue<string>("LoginCloseIcon");
                headerTextColor = _appConfig.GetConfigurationValue<string>("LoginHeaderFontColor");
            }
            else
            {
                headerTextColor = _appConfig.GetConfigurationValue<string>("HeaderFontColor");
                closeImg = _appConfig.CloseIcon;
            }

            deleteIcon = _appConfig.GetConfigurationValue<string>("DeleteIcon");
        }
        /// <summary>
        /// Tries the close targets in order: a stored CurrentUri, the gallery carousel,
        /// edit-bookmark, bookmark carousel and download management, then home.
        /// </summary>
        public async void HandleClick()
        {
            if (!string.IsNullOrEmpty(_global.CurrentUri))
            {
                // CurrentUri is left set in this branch, unlike the branch below, so a later close
                // goes to the same place.
                _navigationManager.NavigateTo(_global.CurrentUri, false, false);
            }
            else
            {
                if (previousNavigationPage == "Gallery-Carousel")
                {
                    if (IsBookmarkCarousal.ToLower() == "True".ToLower())
                    {
                        // With IsBookmarkCarousal "TRUE" and ArticleId "42" this opens
                        // bookmarkcarousal/42; any other value, "false" included, opens the
                        // content carousel for the article, parent and section.
                        _navigationManager.NavigateTo($"bookmarkcarousal/{ArticleId}", false, false);
                    }
                    else
                    {
                        _navigationManager.NavigateTo($"/content-carousel/Issue/{ArticleId}/{ParentId}/{SectionId}", false, false);
                    }
                }
                else if (isForEditBookmark)
                {
                    NavigateBackToPage();
                }
				else if (previousNavigationPage.ToLower() == "bookmarkcarousal".ToLower())
				{
					_navigationManager.NavigateTo("/bookmarks", false, false);
				}
				else if (previousNavigationPage.ToLower() == "managedownload")
				{
					_navigationManager.NavigateTo($"settings", false, false);
				}
				else
				{
					await _jsRuntime.InvokeVoidAsync("showHeaderIfMissing");
					_navigationManager.NavigateTo("home", false, false);
				}
				// Cleared after every parameter-based navigation so an old URI cannot capture the
				// next close.
				_global.CurrentUri = null;
            }
        }
        /// <summary>
        /// A MAUI alert asks first; DisplayAlert returns true only for DELETE, and only then are
        /// the article's bookmarks removed and the user sent back, while CANCEL changes nothing.
        /// </summary>
        public async void DeleteBookmark()
        {
            if (await Application.Current!.MainPage!.DisplayAlert("Delete", "Are you sure you want to permanently delete this?", "DELETE", "CANCEL"))
            {
                await _contentRepository.DeleteBookmarksByArticleId(ArticleId);
                NavigateBackToPage();
            }
        }

        /// <summary>
        /// Used by both the edit-bookmark close and delete: FromArticle "true" in any case goes
        /// back to the article in the content carousel, and anything else goes to the bookmark
        /// list; FromArticle must be non-null.
        /// </summary>
        public void NavigateBackToPage()
        {
            if (FromArticle.ToLower() == "True".ToLower())
            {
                _navigationManager.NavigateTo($"/content-carousel/Issue/{ArticleId}/{ParentId}/{SectionId}", false, false);
            }
            else
            {
                _navigationManager.NavigateTo("/bookmarks", false, false);
            }
        }

        /// <summary>
        /// Returns login-header-style for the login page and header-style otherwise;
        /// BuildRenderTree appends close-header-container to it.
        /// </summary>
        public string GetHeaderBgColor()
        {
            if (previousNavigationPage.ToLower() == "ClientLogin".ToLower())
            {
                return "login-header-style";
            }
            return "header-style";
        }
    }
}
