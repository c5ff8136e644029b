/*
 * Shows the signed-in user's membership card, or a join prompt when no card can be read. After the
 * first render the page loads the current user, reads the JSON in its PermissionList as
 * MemberCardDetails and sets isMember, then reads the header icon from app config and renders
 * again. BuildRenderTree uses isMember and cardDetails to choose between the card and the join
 * view. The join link's click goes through GoToRegister to an external browser.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Newtonsoft.Json;
using TalsaFen.Core.Models;
using TalsaFen.Core.Models.Account;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Models.Membership;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Client.Pages;

public class MembershipCardPage : ComponentBase
{
    [Inject] IHelper _helper { get; set; }
    [Inject] IAppConfig _appConfig { get; set; }
    [Inject] IContentRepository _contentRepository { get; set; }

    /// <summary>
    /// Chooses the view BuildRenderTree draws. It is true only when a card was read with both a
    /// name label and a membership number.
    /// </summary>
    private bool isMember;
    private MemberCardDetails cardDetails;
    /// <summary>
    /// Null until after the first render, so the header image is first drawn with no source.
    /// </summary>
    private string membershipIcon;

    protected async override Task OnInitializedAsync()
    {

    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Runs only on the first render, so the card loads once per component instance. Until
            // it finishes, the page shows the join view and a header without an icon.
            await Initialize();
            membershipIcon = _appConfig.GetConfigurationValue<string>("MembershipIcon");
            // Initialize renders only for a member, so the icon needs its own render.
            StateHasChanged();
        }
    }

    /// <summary>
    /// A member's PermissionList holds JSON that is read as MemberCardDetails. With no user, or a
    /// blank PermissionList or one of publication abbreviations, isMember stays false and the join
    /// view is shown.
    /// </summary>
    public async Task Initialize()
    {
        var user = await _contentRepository.GetCurrentUser();
        if (user == null || string.IsNullOrWhiteSpace(user.PermissionList))
        {
            isMember = false;
            return;
        }

        var json = user.PermissionList;
        // Only text whose first non-blank character is an opening brace is read as card JSON. A
        // value such as "A,B" leaves isMember false and cardDetails unset.
        if (string.IsNullOrWhiteSpace(json) || !json.TrimStart().StartsWith('{'))
        {
            isMember = false;
            return;
        }

        cardDetails = JsonConvert.DeserializeObject<MemberCardDetails>(json);
        // Honors, grade and expiry may be blank. Only the label and the membership number decide
        // membership, so a card with a number but no label still shows the join view.
        isMember = !string.IsNullOrWhiteSpace(cardDetails.Label) && !string.IsNullOrWhiteSpace(cardDetails.MembershipNumber);

        // InvokeAsync runs the refresh through the renderer's synchronization context.
        await InvokeAsync(() => StateHasChanged());
    }

    public async void GoToRegister()
    {
        var Url = _appConfig.GetConfigurationValue<string>("RegisterMembershipUrl");
        // With no RegisterMembershipUrl configured, the click does nothing.
        if (string.IsNullOrEmpty(Url))
        {
            return;
        }

        _helper.RedirectToExternalBrowser(Url);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "membership-body");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "membership-header");
        builder.OpenElement(4, "img");
        builder.AddAttribute(5, "class", "membership-header-icon");
        builder.AddAttribute(6, "src", membershipIcon);
        builder.CloseElement();
        builder.AddMarkupContent(7, "\r\n        Membership card\r\n    ");
        builder.CloseElement();

        // Both checks are needed because cardDetails stays null whenever Initialize returns early.
        if (isMember && cardDetails != null)
        {
            // Sequence numbers are fixed for each source position, 8–34 here and 35–44 in the join
            // branch, so Blazor's diff can match the elements of each branch from one render to
            // the next.
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "membership-body-container");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "membership-container");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "membership-card-content");
            builder.AddMarkupContent(14, "<div class=\"membership-card-title\">Membership card</div>\r\n");

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "membership-info");

            builder.OpenElement(17, "p");
            builder.AddMarkupContent(18, "<span class=\"membership-label\">Name:</span>");
            builder.AddContent(19, cardDetails.Label);
            builder.AddMarkupContent(20, "<br>");
            builder.AddContent(21, cardDetails.Honors);
            builder.CloseElement();

            builder.AddMarkupContent(22, "\r\n<div class=\"separator\"></div>\r\n");

            builder.OpenElement(23, "p");
            builder.AddMarkupContent(24, "<span class=\"membership-label\">Member no.:</span>");
            builder.AddContent(25, cardDetails.MembershipNumber);
            builder.CloseElement();

            builder.AddMarkupContent(26, "\r\n<div class=\"separator\"></div>\r\n");

            builder.OpenElement(27, "p");
            builder.AddMarkupContent(28, "<span class=\"membership-label\">Grade:</span>");
            builder.AddContent(29, cardDetails.MembershipGradeName);
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(30, "\r\n");
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "membership-expires");
            builder.AddContent(33, "Expires: ");
            // ExpiryDate is written as plain text content, after the "Expires: " label.
            builder.AddContent(34, cardDetails.ExpiryDate);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "nomember-container");
            builder.AddMarkupContent(37, "<h3>JOIN THE SOCIETY</h3>\r\n");
            builder.AddMarkupContent(38, "<p>Membership of the Society is perfectly designed for every stage of your payroll journey.</p>\r\n");
            builder.AddMarkupContent(39, "<p>Ensure you have knowledge and support needed to achieve your professional and personal goals.</p>\r\n");
            builder.OpenElement(40, "p");
            builder.AddContent(41, " Join online at ");
            builder.OpenElement(42, "a");
            // Because the callback is created with this as its receiver, Blazor renders the page
            // again after GoToRegister is invoked.
            builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToRegister));
            builder.AddContent(44, "members.example/join");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Closes the membership-body div opened at the start, after whichever branch ran.
        builder.CloseElement();
    }
}
