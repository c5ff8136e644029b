namespace TalsaFen.Core.Models.Account;

/// <summary>
/// The signed-in user's profile, kept in local storage under "Profile".
/// </summary>
public class ProfileModel
{
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string ImageUrl { get; set; }
}

/// <summary>
/// Username and password of the account login form, posted url-encoded as a password grant.
/// </summary>
public class LoginModel
{
    [System.ComponentModel.DataAnnotations.Required]
    public string username { get; set; }
    [System.ComponentModel.DataAnnotations.Required]
    public string password { get; set; }

    public Dictionary<string, string> ToDictionary() => new()
    {
        ["grant_type"] = "password",
        ["username"] = username,
        ["password"] = password
    };
}
