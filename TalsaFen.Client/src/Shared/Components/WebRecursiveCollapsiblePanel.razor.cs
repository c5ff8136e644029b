/*
 * Renders one level of a menu tree held in a cascading item list, showing only the items whose
 * ParentId matches this panel's ParentId. An item with children becomes a collapsible header, and
 * an opened header nests another instance of this component with the child's id as its ParentId,
 * so the tree unfolds one level per open panel while every level shares the same list. An item
 * without children becomes an article link, and what a click does next depends on whether
 * IsFromMenu is empty.
 */
using CommunityToolkit.Mvvm.Messaging;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

using TalsaFen.Core.Models.Menu;
using TalsaFen.Core.Models.WeakReferenceMessenger;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Client.Shared.Components;

public class WebRecursiveCollapsiblePanel : ComponentBase
{
    [Inject] private IRefreshWebHeaderService _refreshWebHeaderService {  get; set; }

    [Parameter]
    public string ParentId { get; set; }
    [Parameter]
    public string SectionParentId { get; set; }
    [Parameter]
    public string IsFromMenu { get; set; }
    [Inject] private IJSRuntime _jsRuntime { get; set; }
    [Inject] private IAppConfig _appConfig { get; set; }
    [Inject] private Microsoft.Extensions.Configuration.IConfiguration _configuration { get; set; }
    [CascadingParameter]
    private List<FlyoutSubmenuModel> Items { get; set; }
    [Inject] private IRefreshFlyoutMenuService _refreshFlyoutMenuService { get; set; }
    [Inject] private NavigationManager _navigationManager { get; set; }
    private bool hasSectionItemColor = false;

    private string? rightArrow;
    private string? articleNameTextColor;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Every nested instance reads this same list, so a change to an item's flags is seen at
        // all levels.
        foreach (var item in Items.Where(i => i.ParentId == ParentId))
        {
            if (item.HasChildren)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "flyout-menu-item flyout-menu-panel");
                __builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPanel(item)));
                // For BgColor "#eee" and BorderColor "#c00" the style is "background-color: #eee;
                // border-left: 15px solid #c00"; an empty BorderColor leaves only the background.
                __builder.AddAttribute(3, "style", "background-color: " + item.BgColor + "; " + (!string.IsNullOrEmpty(item.BorderColor) ? "border-left: 15px solid " + item.BorderColor : ""));

                __builder.OpenElement(4, "p");
                __builder.AddAttribute(5, "class", GetSectionTextStyle());
                __builder.AddContent(6, item.Name);
                __builder.CloseElement();

                __builder.AddMarkupContent(7, "\r\n            ");

                __builder.OpenElement(8, "div");
                __builder.AddAttribute(9, "class", "collapse-icon");

                // Open headers show the configured down arrow; closed ones show the right arrow
                // read in OnInitializedAsync.
                if (item.PanelOpened)
                {
                    __builder.OpenElement(10, "img");
                    __builder.AddAttribute(11, "src", _appConfig.ArrowDownIcon);
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(12, "img");
                    __builder.AddAttribute(13, "src", rightArrow);
                    __builder.CloseElement();
                }

                __builder.CloseElement();

                __builder.CloseElement();

                if (item.PanelOpened)
                {
                    // The nested panel exists only while PanelOpened is true, so closing a header
                    // removes its whole subtree from the page.
                    __builder.OpenComponent<WebRecursiveCollapsiblePanel>(14);
                    __builder.AddComponentParameter(15, "ParentId", item.Id);
                    __builder.AddComponentParameter(16, "SectionParentId", SectionParentId);
                    __builder.AddComponentParameter(17, "IsFromMenu", IsFromMenu);
                    __builder.CloseComponent();
                }
            }
            else
            {
                __builder.OpenElement(18, "div");
                __builder.AddAttribute(19, "class", "flyout-menu-item flyout-menu-content");

                __builder.OpenElement(20, "a");
                __builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RedirectToArticle(item)));

                __builder.OpenElement(22, "p");
                __builder.AddAttribute(23, "class", "flyout-submenu-body-article");
                __builder.AddContent(24, item.Name);
                __builder.CloseElement();

                // Only an article flagged as selected gets the indicator.
                if (item.IsArticalSelected)
                {
                    __builder.AddMarkupContent(25, "<div class=\"indicator\"></div>");
                }

                __builder.CloseElement();

                __builder.CloseElement();
            }
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // Menu mode and section mode read different font colours.
        if (string.IsNullOrEmpty(IsFromMenu))
        {
            articleNameTextColor = _appConfig.FlyoutMenuFontColor;
        }
        else
        {
            articleNameTextColor = _appConfig.GetConfigurationValue<string>("FlyoutSectionSubMenuFontColor");
        }

        rightArrow = _appConfig.GetConfigurationValue<string>("ArrowRightIcon");
    }

    private async Task OpenPanel(FlyoutSubmenuModel? item)
    {
        // PanelOpened lives on the shared item, so the open state outlives re-renders of this
        // instance.
        item.PanelOpened = !item.PanelOpened;
        await InvokeAsync(StateHasChanged);
    }

    private void RedirectToArticle(FlyoutSubmenuModel Item)
    {
        // The route carries the article id, this panel's ParentId and the section parent id.
        _navigationManager.NavigateTo($"content-carousel/Issue/{Item.Id}/{ParentId}/{SectionParentId}");
        if (string.IsNullOrEmpty(IsFromMenu))
        {
            // In menu mode the selection is cleared on every item in the shared list before the
            // clicked one is marked, so only one article shows the indicator.
            _refreshFlyoutMenuService.CallRequestRefresh();
            Items.ForEach(x => { x.IsArticalSelected = false; });
            Item.IsArticalSelected = true;
            _refreshWebHeaderService.CallRequestContentRefresh();
        }
        else
        {
            // Outside menu mode the selection is sent through the default WeakReferenceMessenger,
            // and this panel's ParentId moves to the section parent, so its next render lists that
            // parent's children.
            var WeakMessage = new WeakReferenceModel()
            {
                ShowSubMenu = false,
                OpenSubMenuPanel = true,
                ParentId = this.ParentId,
                SectionParentId = this.SectionParentId,
                ArticalId = Item.Id
            };
            this.ParentId = SectionParentId;
            WeakReferenceMessenger.Default.Send(new WeakReferenceMessage(WeakMessage));
        }
    }

    public String GetSectionTextStyle()
    {
        // Only the exact string "false" gives the bold section style; "False", null and empty give
        // none.
        if (IsFromMenu == "false")
            return "section-bold text-upper t-20";

        return "";
    }


    public String GetBorderClass(bool hasChild)
    {
        // IsFromMenu is compared to "true" ignoring case; with a dark theme, any non-null value
        // other than "true" gets the orange bottom border.
        if (this._appConfig.IsDarkTheme && this.IsFromMenu != null)
        {
            if (this.IsFromMenu.ToLower() == "True".ToLower())
            { 
                return string.Empty;
            }
            return "flyout-menu-border-bottom-orange";
        }
      

        // Reached with a light theme or a null IsFromMenu: an item with children outside menu mode
        // gets "no-border h-50" unless HasSectionAccordianBorder is set.
        if (!_appConfig.GetConfigurationValue<bool>("HasSectionAccordianBorder") && IsFromMenu != null && IsFromMenu.ToLower() != "True".ToLower() && hasChild)
        {
            return "no-border h-50";            
        }
        return string.Empty;
    }

    public String MultilineText() {

        // Any non-null value other than "true", in any case, gives multiline text; null gives
        // none.
        if (IsFromMenu != null && IsFromMenu.ToLower() != "True".ToLower())
        {
            return "multiline-text";
        }
        return string.Empty;
    }
}
