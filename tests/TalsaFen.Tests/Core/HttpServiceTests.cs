/*
 * Checks how the HTTP service shapes requests. A local echo host reports the Content-Type of a
 * form post and the Authorization header of a GET. A token fetched from the hub and stored in
 * local storage lets an authenticated hub endpoint answer.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using TalsaFen.Core.Models.Account;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Tests.Core;

public class HttpServiceTests(HubFixture hub) : AppTest(hub)
{
    [Fact]
    public async Task TheStoredTokenGoesOnlyOnTheRequestThatReadsItAndAFormIsSentAsAForm()
    {
        // A second host that answers with what it was sent: the Authorization header of a GET, the Content-Type of a POST.
        var echo = WebApplication.CreateBuilder().Build();
        // Port 0 lets the system pick a free port, and the bound address is read from Urls after
        // StartAsync.
        echo.Urls.Add("http://127.0.0.1:0");
        echo.MapGet("/", (HttpRequest r) => new AuthenticationModel { access_token = r.Headers.Authorization.ToString() });
        echo.MapPost("/", (HttpRequest r) => new AuthenticationModel { access_token = r.ContentType });
        await echo.StartAsync();
        var url = echo.Urls.First() + "/";
        var http = Get<IHttpService>();

        Assert.Equal("application/x-www-form-urlencoded", (await http.PostUrlEncoded<AuthenticationModel>(url, new Dictionary<string, string> { ["username"] = "dana" })).access_token);
        var token = await http.PostUrlEncoded<AuthenticationModel>(HubFixture.Domain + "api/token", new Dictionary<string, string> { ["grant_type"] = "password", ["username"] = "dana", ["password"] = "harbor-light-7" });
        LocalStorage["AuthToken"] = JsonSerializer.Serialize(token);
        Assert.NotNull(await http.Get<JsonElement?>(HubFixture.Domain + "api/UserManagement/getCurrentUser"));
        await http.Delete(url);
        LocalStorage.Remove("AuthToken");

        // With AuthToken removed from local storage, a GET to the echo host carries no
        // Authorization header, so the echoed value is empty.
        Assert.Equal("", (await http.Get<AuthenticationModel>(url)).access_token);
        await echo.StopAsync();
    }
}
