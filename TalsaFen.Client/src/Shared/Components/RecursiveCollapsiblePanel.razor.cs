/*
 * Renders one level of a nested flyout menu from a flat, cascaded list of submenu items, showing
 * only the items whose ParentId equals this instance's ParentId. Items with children become
 * clickable headers that flip PanelOpened; while a header is open it hosts another instance of
 * this component with ParentId set to that item's Id, so each level of the tree is one instance.
 * Leaf items become links that navigate to a content-carousel route. IsFromMenu picks the click
 * behaviour: when empty, a leaf click asks for a menu refresh and marks that item selected;
 * otherwise it sends two WeakReferenceMessenger messages.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using TalsaFen.Core.Models.Menu;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;
using TalsaFen.Core.Models.WeakReferenceMessenger;
using CommunityToolkit.Mvvm.Messaging;

namespace TalsaFen.Client.Shared.Components
{
    public class RecursiveCollapsiblePanel : ComponentBase
    {
        [Inject] private IJSRuntime _jsRuntime { get; set; }
        [Inject] private IAppConfig? _appConfig { get; set; }
        [Inject] private IConfiguration _configuration { get; set; }
        [Inject] private IRefreshFlyoutMenuService _refreshFlyoutMenuService { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }
        [Parameter]
        public string ParentId { get; set; }
        [Parameter]
        public string? SectionParentId { get; set; }
        [Parameter]
        public string IsFromMenu { get; set; }
        /// <summary>
        /// Items arrives by cascade rather than as a parameter, so every nested instance works on
        /// the same list objects, and flag changes made at one level are seen at all others.
        /// </summary>
        [CascadingParameter]
        private List<FlyoutSubmenuModel> Items { get; set; }
        private bool hasSectionItemColor = false;
        private string rightArrow;
        private string articleNameTextColor;
        /// <summary>
        /// The article text colour is fixed once here: an empty IsFromMenu uses the
        /// FlyoutMenuFontColor property, and any other value uses the FlyoutSectionSubMenuFontColor
        /// configuration key.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            if(string.IsNullOrEmpty(IsFromMenu))
            {
                articleNameTextColor = _appConfig.FlyoutMenuFontColor;
            }
            else
            {
                articleNameTextColor = _appConfig.GetConfigurationValue<string>("FlyoutSectionSubMenuFontColor");
            }
            rightArrow = _appConfig.GetConfigurationValue<string>("ArrowRightIcon");
        }

        private async Task OpenPanel(FlyoutSubmenuModel item)
        {
            // The open state lives on the shared model object, not on the component, so it
            // survives re-renders and is read back in BuildRenderTree.
            item.PanelOpened = !item.PanelOpened;
            await InvokeAsync(StateHasChanged);
        }

        private void RedirectToArticle(FlyoutSubmenuModel item)
        {
            // For example, Id "7", ParentId "3" and a null SectionParentId give
            // "content-carousel/Issue/7/3/", because a null interpolates as an empty string.
            _navigationManager.NavigateTo($"content-carousel/Issue/{item.Id}/{ParentId}/{SectionParentId}", forceLoad: false,replace : false);
            if(string.IsNullOrEmpty(IsFromMenu))
            {
                _refreshFlyoutMenuService.CallRequestRefresh();
                // Clearing every flag before setting the clicked one leaves exactly one selected
                // item in the shared list.
                Items.ForEach(x => x.IsArticalSelected = false);
                item.IsArticalSelected = true;
            }
            else
            {
                // The first message carries only SectionParentId with ShowSubMenu true; the
                // second, sent after it, carries this level's ParentId, SectionParentId and the
                // article Id.
                var weakReferenceHideFlyoutMenu = new WeakReferenceModel
                {
                    ShowSubMenu = true,
                    OpenSubMenuPanel = false,
                    ParentId = SectionParentId
                };
                WeakReferenceMessenger.Default.Send(new WeakReferenceMessage(weakReferenceHideFlyoutMenu));

                var weakReferenceMessage = new WeakReferenceModel
                {
                    ShowSubMenu = false,
                    OpenSubMenuPanel = true,
                    ParentId = ParentId,
                    SectionParentId = SectionParentId,
                    ArticalId = item.Id
                };
                // This runs after ParentId is copied into the message, so the message keeps the
                // old value, while later renders of this instance filter by SectionParentId until
                // the parent supplies parameters again.
                ParentId = SectionParentId;
                WeakReferenceMessenger.Default.Send(new WeakReferenceMessage(weakReferenceMessage));
            }
        }
        public string GetSectionTextStyle()
        {
            var hasSectionUpperCase = _appConfig.GetConfigurationValue<bool>("hasArticleTitleUpperCase");
            var textUpperCase = hasSectionUpperCase? "text-upper":"";
            // Only the exact lowercase string "false" gets the bold section classes; null, "False"
            // or any other value yields an empty class.
            if(IsFromMenu == "false")
            return $"section-bold {textUpperCase} t-18";
            return "";
        }
        public string GetBorderClass(bool hasChild)
        {

            // In dark theme, any non-null IsFromMenu other than "true" (case-insensitive) gets the
            // orange bottom border whether or not the item has children, and "true" gets nothing.
            if(_appConfig.IsDarkTheme && IsFromMenu != null)
            {
                if (IsFromMenu.ToLower() != bool.TrueString.ToLower())
                {
                    return "flyout-menu-border-bottom-orange";
                }
                else
                {
                    return string.Empty;
                }
            }
            else if(!_appConfig.GetConfigurationValue<bool>("HasSectionAccordianBorder") && IsFromMenu !=null && IsFromMenu.ToLower() != bool.TrueString.ToLower() && hasChild)
            {
                // Reached only for header rows, when the section accordion border setting is off
                // and IsFromMenu is non-null and not "true".
                return $"no-border h-50";
            }
            return string.Empty;
        }
        public string MultilineText() => "multiline-text";

        /// <summary>
        /// The sequence numbers are constants per call site rather than counters, so each row built
        /// in the loop reuses the same numbers and the renderer can diff rows across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Items with no matching ParentId render nothing; a null ParentId matches items whose
            // ParentId is also null.
            foreach (var item in Items.Where(i => i.ParentId == ParentId))
            {
                if (item.HasChildren)
                {
                    builder.OpenElement(0, "div");
                    builder.AddAttribute(1, "class", $"{GetBorderClass(true)} flyout-menu-item flyout-menu-panel");
                    builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPanel(item)));
                    // The left border is added only when the item has a BorderColor; otherwise the
                    // style holds just the background colour.
                    var borderStyle = !string.IsNullOrEmpty(item.BorderColor) ? $"border-left: 15px solid {item.BorderColor}" : "";
                    builder.AddAttribute(3, "style", $"background-color: {item.BgColor}; {borderStyle}");
                    builder.OpenElement(4, "p");
                    builder.AddAttribute(5, "class", GetSectionTextStyle());
                    builder.AddContent(6, item.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(7, "\r\n            ");
                    builder.OpenElement(8, "div");
                    builder.AddAttribute(9, "class", "collapse-icon");
                    // An open header shows ArrowDownIcon; a closed one shows the icon read from
                    // ArrowRightIcon at initialization.
                    if (item.PanelOpened)
                    {
                        builder.OpenElement(10, "img");
                        builder.AddAttribute(11, "class", "down-arrow");
                        builder.AddAttribute(12, "src", _appConfig.ArrowDownIcon);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(13, "img");
                        builder.AddAttribute(14, "class", "up-arrow");
                        builder.AddAttribute(15, "src", rightArrow);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    if (item.PanelOpened)
                    {
                        // The child level exists only while the header is open, so closing the
                        // header removes the whole subtree below it.
                        builder.OpenComponent<RecursiveCollapsiblePanel>(16);
                        builder.AddComponentParameter(17, nameof(ParentId), item.Id);
                        builder.AddComponentParameter(18, nameof(SectionParentId), SectionParentId);
                        builder.AddComponentParameter(19, nameof(IsFromMenu), IsFromMenu);
                        builder.CloseComponent();
                    }
                }
                else
                {
                    builder.OpenElement(20, "div");
                    builder.AddAttribute(21, "class", $"{GetBorderClass(false)} flyout-menu-item flyout-menu-content");
                    builder.OpenElement(22, "a");
                    // The click is handled in code through RedirectToArticle; the anchor gets no
                    // href.
                    builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RedirectToArticle(item)));
                    // The selected article relies on its CSS class for colour, while an unselected
                    // one gets the configured colour inline.
                    if (item.IsArticalSelected)
                    {
                        builder.OpenElement(24, "p");
                        builder.AddAttribute(25, "class", $"{MultilineText()} flyout-submenu-body-article-selected");
                        builder.AddContent(26, item.Name);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(27, "p");
                        builder.AddAttribute(28, "class", $"{MultilineText()} flyout-submenu-body-article");
                        builder.AddAttribute(29, "style", $"color: {articleNameTextColor}");
                        builder.AddContent(30, item.Name);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
        }
    }
}
