/*
 * Renders a login form and, on a valid submit, exchanges the entered credentials for a token from
 * the CMS domain's token endpoint. The inputs write straight into LoginRequest, whose data
 * annotations gate submission, so LoginUser runs only once the model validates. A non-null token
 * response is saved to local storage. The current user's profile is then fetched and saved, a
 * profile refresh is signalled and the user is sent to the profile page. A null response only
 * shows an error and leaves the user on the form, while Cancel goes to settings without
 * submitting.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using TalsaFen.Core.Models.Account;
using MudBlazor;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;
using Microsoft.JSInterop;
using TalsaFen.Core;

namespace TalsaFen.Client.Pages.Account
{
    [Route("/account/login2")]
    public class Login : ComponentBase
    {
        /// <summary>
        /// Signalled once per successful login, after the profile fetch has returned.
        /// </summary>
        [Inject]
        private IRefreshProfileService _refreshProfileService { get; set; }

        [Inject] private ISnackbar snackbar { get; set; }
        [Inject] private ILocalStorageService _localStorage { get; set; }
        [Inject] private NavigationManager navigationManager { get; set; }
        [Inject] private IHttpService _httpService {get; set;}
        [Inject] private IAppConfig _appConfig { get; set; }

        /// <summary>
        /// Serves as the EditForm model and is bound two-way to both inputs. Its username and
        /// password are sent as url-encoded form fields through ToDictionary.
        /// </summary>
        public LoginModel LoginRequest { get; set; } = new LoginModel();
        private async Task LoginUser()
        {
            // Credentials go as a form-url-encoded POST, and a null result is the only failure
            // this method checks for.
            var result =
                await _httpService.PostUrlEncoded<AuthenticationModel>(_appConfig.ReptileCMSDomain + "api/token",
                    LoginRequest.ToDictionary());
            if (result != null)
            {
                // Stored under "AuthToken" before the profile request, so the profile call is made
                // only once a token has been obtained and saved.
                await _localStorage.SetItemAsync("AuthToken", result);
                snackbar.Add("Logged in successfully", Severity.Success);

                // A null profile does not stop the refresh signal or the redirect below.
                var profileResult = await _httpService.Get<ProfileModel>(_appConfig.ReptileCMSDomain + "api/UserManagement/getCurrentUser");

                if (profileResult != null)
                {
                    await _localStorage.SetItemAsync("Profile", profileResult);
                }
                // Also fires when the profile fetch returned null, in which case any earlier
                // "Profile" entry in storage is left unchanged.
                _refreshProfileService.CallRequestRefresh();
                
                RedirectToProfile();

            }
            else
            {
                snackbar.Add("Username or password is incorrect.", Severity.Error);

            }
        }

        private void RedirectToProfile()
        {
            // Passing false for forceLoad keeps navigation client-side without reloading the app.
            // Passing false for replace adds a history entry, so Back returns here.
            navigationManager.NavigateTo("/account/profile2", false, false);
        }

        private void RedirectToSettings()
        {
            navigationManager.NavigateTo("/settings", false,false);
        }

        /// <summary>
        /// Sequence numbers are fixed literals at each call so the renderer can diff successive
        /// renders. Changing the structure needs new, stable literals rather than computed ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form");
            builder.AddMarkupContent(2, "<div class=\"form-header\"><h3>Login</h3>\r\n        <hr></div>\r\n    ");
            builder.OpenComponent<EditForm>(3);
            builder.AddComponentParameter(4, "Model", LoginRequest);
            // EditForm invokes this only when DataAnnotationsValidator reports no errors on
            // LoginRequest.
            builder.AddComponentParameter(5, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, LoginUser));
            builder.AddComponentParameter(6, "class", "w-100");
            // The ChildContent fragment is rebuilt on each render of the form, with its own
            // builder continuing the numbering.
            builder.AddAttribute(7, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                formBuilder.OpenComponent<DataAnnotationsValidator>(8);
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(9, "\r\n        ");
                formBuilder.OpenElement(10, "div");
                formBuilder.AddAttribute(11, "class", "form-body");

                formBuilder.OpenElement(12, "div");
                formBuilder.AddAttribute(13, "class", "form-input");
                formBuilder.AddMarkupContent(14, "<label>Username:</label>\r\n                ");
                formBuilder.OpenComponent<InputText>(15);
                formBuilder.AddComponentParameter(16, "class", "form-control");
                formBuilder.AddComponentParameter(17, "placeholder", "Username");
                formBuilder.AddComponentParameter(18, "Value", LoginRequest.username);
                formBuilder.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<string>(this, value => LoginRequest.username = value));
                // Names the same model member as Value, so the EditContext can track this field
                // and attach validation messages to it.
                formBuilder.AddComponentParameter(20, "ValueExpression", (Expression<Func<string>>)(() => LoginRequest.username));
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(21, "\r\n                ");
                formBuilder.OpenComponent<ValidationMessage<string>>(22);
                // Shows messages for the field identified by the same expression as the input's
                // ValueExpression.
                formBuilder.AddComponentParameter(23, "For", (Expression<Func<string>>)(() => LoginRequest.username));
                formBuilder.CloseComponent();
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(24, "\r\n            ");

                formBuilder.OpenElement(25, "div");
                formBuilder.AddAttribute(26, "class", "form-input");
                formBuilder.AddMarkupContent(27, "<label>Password:</label>\r\n                ");
                formBuilder.OpenComponent<InputText>(28);
                // Passed through to the rendered input as an extra attribute, which masks the
                // typed characters.
                formBuilder.AddComponentParameter(29, "type", "password");
                formBuilder.AddComponentParameter(30, "class", "form-control");
                formBuilder.AddComponentParameter(31, "placeholder", "Password");
                formBuilder.AddComponentParameter(32, "Value", LoginRequest.password);
                formBuilder.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<string>(this, value => LoginRequest.password = value));
                formBuilder.AddComponentParameter(34, "ValueExpression", (Expression<Func<string>>)(() => LoginRequest.password));
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(35, "\r\n                ");
                formBuilder.OpenComponent<ValidationMessage<string>>(36);
                formBuilder.AddComponentParameter(37, "For", (Expression<Func<string>>)(() => LoginRequest.password));
                formBuilder.CloseComponent();
                formBuilder.CloseElement();

                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(38, "\r\n        ");

                formBuilder.OpenElement(39, "div");
                formBuilder.AddAttribute(40, "class", "form-actions");
                // A static submit button, so clicking it submits the EditForm and runs validation
                // first.
                formBuilder.AddMarkupContent(41, "<button type=\"submit\" class=\"border-2 border-indigo-900 w-11/12 m-auto border-solid font-bold text-lg text-indigo-900 rounded-sm\">Login</button>\r\n            ");
                formBuilder.OpenElement(42, "button");
                // The "button" type keeps Cancel from submitting the form, so it navigates to
                // settings without validating or calling LoginUser.
                formBuilder.AddAttribute(43, "type", "button");
                formBuilder.AddAttribute(44, "class", "border-2 border-indigo-900 w-11/12 m-auto border-solid font-bold text-lg text-indigo-900 rounded-sm");
                formBuilder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RedirectToSettings));
                formBuilder.AddContent(46, "Cancel");
                formBuilder.CloseElement();
                formBuilder.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
