// Stand-in for the publisher's sign-in service (the AutiApiURL, PermissionApiURL and AuthUserStatusURL
// settings): REST (JSON) and SOAP-style (form in, XML out) calls checked against users.json; and for the
// account service of the Login page (password grant token, current user's profile under the Domain setting).
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace ContentHub;

public record HubUser(string UserId, string Login, string Name, string Email, string Password, string PermissionList, bool Active);

public static class HubAuth
{
    // The Status values of the app's StatusCode enum.
    public const int Success = 1, Failed = 0;

    private static readonly JsonSerializerOptions Options = new() { PropertyNameCaseInsensitive = true };

    /// <summary>The app reads these answers with System.Text.Json's defaults, so names stay as written.</summary>
    private static readonly JsonSerializerOptions AsWritten = new();

    private static List<HubUser> Users(HubStore store) =>
        JsonSerializer.Deserialize<List<HubUser>>(File.ReadAllText(Path.Combine(store.DataFolder, "users.json")), Options);

    /// <summary>The user whose login or email is given, when the password matches.</summary>
    private static HubUser SignIn(HubStore store, string login, string password) => Users(store).FirstOrDefault(u =>
        (string.Equals(u.Login, login, StringComparison.OrdinalIgnoreCase) || string.Equals(u.Email, login, StringComparison.OrdinalIgnoreCase))
        && u.Password == password);

    /// <summary>A token that stays the same for a user until the password changes.</summary>
    private static string Token(HubUser user) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(user.UserId + ":" + user.Password)))[..32].ToLowerInvariant();

    private static IResult Xml(XElement element) => Results.Content(new XDocument(new XDeclaration("1.0", "utf-8", null), element).Declaration + element.ToString(), "text/xml");

    public static void Map(WebApplication app, HubStore store)
    {
        // REST: AuthRequest { CredentialOne, CredentialTwo, AppId, DeviceId, Version } -> AuthResponse.
        // SOAP: form UserLoginName, Password -> <AuthSOAPResponse>. A wrong password is refused with 401.
        app.MapPost("/api/auth/login", async (HttpRequest request, ILogger<HubStore> log) =>
        {
            string login, password;
            if (request.HasFormContentType)
            {
                var form = await request.ReadFormAsync();
                (login, password) = (form["UserLoginName"], form["Password"]);
            }
            else
            {
                var body = await ContentHubServer.ReadJson(request);
                (login, password) = (body?["CredentialOne"]?.ToString(), body?["CredentialTwo"]?.ToString());
            }
            var user = SignIn(store, login, password);
            log.LogInformation("Sign-in of {Login}: {Result}", login, user == null ? "refused" : user.Active ? "active" : "inactive");
            if (user == null)
                return Results.Unauthorized();
            var status = user.Active ? Success : Failed;
            if (request.HasFormContentType)
                return Xml(new XElement("AuthSOAPResponse", new XElement("UserId", user.UserId), new XElement("Status", status)));
            return Results.Json(new { user.UserId, user.Name, user.Email, LoginType = "Credentials", UserToken = Token(user), Status = status }, AsWritten);
        });

        // SOAP: form UserID -> <AccessPermissionResponse><PermissionList>abbreviations of the publications allowed</PermissionList>.
        app.MapPost("/api/auth/permissions", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var user = Users(store).FirstOrDefault(u => u.UserId == form["UserID"]);
            return user == null ? Results.NotFound() : Xml(new XElement("AccessPermissionResponse", new XElement("PermissionList", user.PermissionList)));
        });

        // Password grant: url-encoded username/password (sent labelled as JSON) -> { access_token }; 400 when refused.
        app.MapPost("/api/token", async (HttpRequest request) =>
        {
            var form = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(await new StreamReader(request.Body).ReadToEndAsync());
            var user = SignIn(store, form.GetValueOrDefault("username"), form.GetValueOrDefault("password"));
            if (user == null)
                return Results.BadRequest(new { error = "invalid_grant" });
            return Results.Json(new { access_token = Token(user), token_type = "bearer" }, AsWritten);
        });

        // The profile of the bearer token's user.
        app.MapGet("/api/UserManagement/getCurrentUser", (HttpRequest request) =>
        {
            var bearer = request.Headers.Authorization.ToString().Replace("Bearer ", "");
            var user = Users(store).FirstOrDefault(u => Token(u) == bearer);
            if (user == null)
                return Results.Unauthorized();
            var names = user.Name.Split(' ', 2);
            return Results.Json(new { FirstName = names[0], LastName = names.ElementAtOrDefault(1), ImageUrl = (string)null }, AsWritten);
        });

        // REST: UserStatusRequest { UserId, UserToken, AppId, Version } -> UserStatusResponse { Status }.
        app.MapPost("/api/auth/status", async (HttpRequest request) =>
        {
            var body = await ContentHubServer.ReadJson(request);
            var user = Users(store).FirstOrDefault(u => u.UserId == body?["UserId"]?.ToString());
            var valid = user != null && user.Active && Token(user) == body?["UserToken"]?.ToString();
            return Results.Json(new { Status = valid ? Success : Failed }, AsWritten);
        });
    }
}
