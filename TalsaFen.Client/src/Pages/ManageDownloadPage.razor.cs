/*
 * Lists the downloaded top-level folders and deletes one on request after a native confirm dialog.
 * The repository removes the stored content, the content service is told of the deletion, and the
 * folder leaves the shown list.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Maui.Controls;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Client.Pages
{
    /// <summary>
    /// The downloaded issues; deleting one after the DELETE/CANCEL alert removes its sections and
    /// tells the flyout menu that it is no longer downloaded.
    /// </summary>
    public partial class ManageDownloadPage : ComponentBase
    {
        [Inject] private IContentRepository _contentRepository { get; set; }
        [Inject] private IContentService _contentService { get; set; }
        [Inject] private IAppConfig _appConfig { get; set; }

        private List<Folder> downloads = [];
        private string deleteIcon;

        protected override async Task OnInitializedAsync()
        {
            deleteIcon = _appConfig.GetConfigurationValue<string>("DeleteIcon");
            // A null result from the repository counts as empty; only folders that are both
            // downloaded and master folders are shown.
            downloads = (await _contentRepository.GetDownloads() ?? []).Where(x => x.IsDownloaded && x.IsMasterFolder).ToList();
        }

        private async Task DeleteDownload(Folder folder)
        {
            // CANCEL returns false and leaves the folder, its content and the list as they are.
            if (!await Application.Current!.MainPage!.DisplayAlert("Delete", "Are you sure you want to permanently delete this?", "DELETE", "CANCEL"))
                return;
            await _contentRepository.DeleteDownload(folder.Id);
            _contentService.UpdateDeleteDownloads(folder.Id);
            downloads.Remove(folder);
        }
    }
}
