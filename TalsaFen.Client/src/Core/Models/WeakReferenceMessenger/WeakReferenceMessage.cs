using CommunityToolkit.Mvvm.Messaging.Messages;

namespace TalsaFen.Core.Models.WeakReferenceMessenger;

/// <summary>
/// Tells the menus which submenu to show and which article is open.
/// </summary>
public class WeakReferenceModel
{
    public bool ShowSubMenu { get; set; }
    public bool OpenSubMenuPanel { get; set; }
    public bool NeedToLoadContainAgain { get; set; }
    public string ParentId { get; set; }
    public string SectionParentId { get; set; }
    public string ArticalId { get; set; }
}

public class WeakReferenceMessage(WeakReferenceModel value) : ValueChangedMessage<WeakReferenceModel>(value);
