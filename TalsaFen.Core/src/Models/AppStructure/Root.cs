/*
 * Root splits the settings JSON in two. The app design holds per-screen styles and default styles,
 * and the configuration names the app and the publication.
 */
namespace TalsaFen.Core.Models.AppStructure;

/// <summary>
/// The "Settings" JSON stored with the app settings (lower-case names are the wire names).
/// </summary>
public class Root
{
    public AppDesign appDesign { get; set; }
    public Configuration configuration { get; set; }
}

public class AppDesign
{
    public List<Screen> screens { get; set; }
    public DefaultStyles defaultStyles { get; set; }
}

public class Screen
{
    /// <summary>
    /// The screen type string, which pairs with this screen's own styles in settings.
    /// </summary>
    public string type { get; set; }
    public ScreenSettings settings { get; set; }
}

public class ScreenSettings
{
    public Styles styles { get; set; }
}

/// <summary>
/// Colours and logo are plain strings as read from the JSON; nothing here checks their format.
/// </summary>
public class Styles
{
    public string logo { get; set; }
    public string backgroundPrimaryColor { get; set; }
    public string fontPrimaryColor { get; set; }
    public string backgroundSecondaryColor { get; set; }
    public string fontSecondaryColor { get; set; }
    public string borderPrimaryColor { get; set; }
    public string borderSecondaryColor { get; set; }
}

public class DefaultStyles
{
    public string logo { get; set; }
    public string primaryColor { get; set; }
    public string secondaryColor { get; set; }
}

public class Configuration
{
    public string name { get; set; }
    public string publicationName { get; set; }
}
