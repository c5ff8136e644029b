/*
 * Lets the user build and order a personal list of topics drawn from content folders. After the
 * first render it loads two lists from the content repository: the subfolders of each master
 * folder that are not yet chosen, grouped under their master folder, and the topics already
 * chosen. A checkbox sets isMyTopic, which decides which list the render tree shows, and reloads
 * that list. Adding a topic saves it with the next order number, removing deletes it, and dragging
 * in the sortable list rewrites every chosen topic's order starting from zero.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using TalsaFen.Client.Pages.Components;
using TalsaFen.Core.Languages;
using TalsaFen.Core.Models.AppStructure;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Services.Interfaces;
using TalsaFen.Core.ViewModels;
using System.Collections.ObjectModel;

namespace TalsaFen.Client.Pages;
public class PickerPage : ComponentBase
{
    [Inject]
    IStringLocalizer<Language> _myResource { get; set; }

    [Inject]
    IJSRuntime JS { get; set; }

    [Inject]
    private IContentRepository _contentRepository { get; set; }

    /// <summary>
    /// One group per master folder, each holding that folder's subfolders that are not already
    /// chosen; rebuilt from the repository on each load.
    /// </summary>
    public List<TopicGroup> availableTopics { get; set; } = new();

    /// <summary>
    /// Chosen topics in display order; SortList reorders this list in place and
    /// PersistTopicsOrderAsync saves its positions.
    /// </summary>
    public List<Topic> selectedTopics { get; set; } = new();

    /// <summary>
    /// True while the checkbox is checked; the render tree then shows the available groups,
    /// otherwise the sortable chosen list.
    /// </summary>
    public bool isMyTopic { get; set; }

    /// <summary>
    /// Data is loaded only after the first render, so that first render shows both lists empty
    /// until the StateHasChanged call below.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {

            await GetAvailableTopicsAsync();
            await GetSelectedTopicsAsync();
            // Puts the localized add-topics text into a CSS custom property on the body, so a
            // stylesheet can show it as generated content; the value sits inside escaped quotes
            // because CSS content needs a quoted string.
            await JS.InvokeVoidAsyncWithErrorHandling("eval", $"document.body.style.setProperty('--add-topics-text', '\"{Language.TopicPageAddTopicsButton}\"');");


            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Rebuilds availableTopics from scratch, so calling it again after adding a topic does not
    /// duplicate groups.
    /// </summary>
    private async Task GetAvailableTopicsAsync()
    {
        try
        {
            var allMasterFolders = await _contentRepository.GetAllMasterFoldersAsync();
            var allSelectedTopics = await _contentRepository.GetAllSelectedTagTopicsAsync();
            availableTopics.Clear();
            foreach (var masterFolder in allMasterFolders)
            {
                var subFolders = await _contentRepository.GetFoldersByParentId(masterFolder.Id);
                ObservableCollection<Topic> filteredFolders = new();
                foreach (var folder in subFolders)
                {
                    // A subfolder is hidden once any chosen topic's EntityId matches its Id.
                    // Example: subfolders 1, 2 and 3 with one chosen topic whose EntityId is 2
                    // give a group listing 1 and 3.
                    if (!allSelectedTopics.Any(x => x.EntityId == folder.Id))
                    {
                        filteredFolders.Add(new Topic
                        {
                            Id = folder.Id,
                            Name = folder.Name
                        });
                    }
                }
                // A master folder is still added when all its subfolders are chosen, so its header
                // appears with no entries under it.
                availableTopics.Add(new TopicGroup(masterFolder.Name, filteredFolders));
            }
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Copies each stored topic into a new Topic so the page list holds its own objects; the
    /// repository call sits outside the try block.
    /// </summary>
    private async Task GetSelectedTopicsAsync()
    {
        var selectedTopicsDatabase = await _contentRepository.GetAllSelectedTagTopicsAsync();

        try
        {
            selectedTopics.Clear();

            foreach (var topic in selectedTopicsDatabase)
            {
                selectedTopics.Add(new Topic
                {
                    Id = topic.Id,
                    EntityId = topic.EntityId,
                    UserId = topic.UserId,
                    Name = topic.Name,
                    Order = topic.Order,
                });
            }
        }
        catch (Exception)
        {
        }
    }

    async void HandleCheck(ChangeEventArgs e)
    {
        // The checkbox has no bound checked value, so this handler is the only place isMyTopic
        // changes, and it reloads whichever list is about to be shown.
        isMyTopic = (bool)e.Value;
        if (isMyTopic)
        {
            await GetAvailableTopicsAsync();
        }
        else
        {
            await GetSelectedTopicsAsync();
        }
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Looks for the clicked topic in each group and handles at most one match, then reloads all
    /// groups so the page matches what was stored.
    /// </summary>
    async void AddTopic(Topic topicPickerModel)
    {
        foreach (var topicGroup in availableTopics)
        {
            var topicDTO = topicGroup.Where(x => x.Id == topicPickerModel.Id).FirstOrDefault();
            if (topicDTO != null)
            {
                topicGroup.Remove(topicDTO);
                // The new topic goes after every existing one: if the biggest stored order is 4,
                // it is saved with order 5.
                var biggestOrder = await _contentRepository.GetTopicsBiggestOrderNumber();

                // The folder Id serves as both Id and EntityId, which is what the filter in
                // GetAvailableTopicsAsync matches against.
                var topic = new Topic
                {
                    Id = topicDTO.Id,
                    EntityId = topicDTO.Id,
                    Name = topicDTO.Name,
                    Order = biggestOrder + 1,
                    UserId = string.Empty
                };

                await _contentRepository.AddTopicAsync(topic);
                await InvokeAsync(StateHasChanged);
                break;
            }
        }
        // Runs even when no group held the topic, so the groups are rebuilt from the repository
        // either way.
        await GetAvailableTopicsAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Does nothing if the topic is not in selectedTopics; otherwise it drops it from the page list
    /// first, then loads the stored topic by Id and deletes it.
    /// </summary>
    async void RemoveSavedTopic(Topic topicPickerModel)
    {
        var topicId = topicPickerModel.Id;
        var topicDTO = selectedTopics.FirstOrDefault(x => x.Id == topicId);
        if (topicDTO != null)
        {
            selectedTopics.Remove(topicDTO);

            var topicToDelete = await _contentRepository.GetTopicById(topicId);
            await _contentRepository.RemoveTopicAsync(topicToDelete);
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Called by the sortable list with the dragged item's old and new index; the list is changed
    /// in place before the new order is saved.
    /// </summary>
    public async void SortList((int oldIndex, int newIndex) indices)
    {
        (int oldIndex, int newIndex) = indices;

        var movedTopic = selectedTopics[oldIndex];
        selectedTopics.RemoveAt(oldIndex);

        // After the removal the list is one shorter, so a newIndex equal to Count means the end.
        // Example: [A,B,C,D] with (1,3) becomes [A,C,D], and 3 is not below 3, so B is appended to
        // give [A,C,D,B].
        if (newIndex < selectedTopics.Count)
        {
            selectedTopics.Insert(newIndex, movedTopic);
        }
        else
        {
            selectedTopics.Add(movedTopic);
        }

        await PersistTopicsOrderAsync();
    }

    /// <summary>
    /// Renumbers every chosen topic from 0 in list order, one update call per topic; [A,C,D,B] is
    /// saved as A=0, C=1, D=2, B=3.
    /// </summary>
    private async Task PersistTopicsOrderAsync()
    {
        int order = 0;

        foreach (var topic in selectedTopics)
        {
            
            Topic newOrder = new()
            {
                Id = topic.Id,
                EntityId = topic.EntityId,
                UserId = topic.UserId,
                Name = topic.Name,
                Order = order
            };

            await _contentRepository.UpdateTopicAsync(newOrder);

            order++;
        }
    }

    /// <summary>
    /// Sequence numbers are fixed for each source position, so elements emitted inside the loops
    /// reuse the same numbers on every pass.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "picker-main-container");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "picker-button b2");
        builder.AddAttribute(4, "id", "picker-button");
        builder.OpenElement(5, "input");
        builder.AddAttribute(6, "type", "checkbox");
        builder.AddAttribute(7, "class", "picker-checkbox");
        // The toggle switch: a checkbox whose change event drives HandleCheck; the knobs and layer
        // elements around it only carry styling.
        builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => HandleCheck(e)));
        builder.CloseElement();
        builder.AddMarkupContent(9, "\r\n        ");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "knobs");
        builder.OpenElement(12, "span");
        builder.AddContent(13, _myResource["TopicPageMyTopicsButton"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(14, "\r\n        <div class=\"layer\"></div>");
        builder.CloseElement();

        // When isMyTopic is false the chosen topics are shown as a draggable list; otherwise the
        // available groups are shown.
        if (!isMyTopic)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "topic-selection-main");
            builder.AddAttribute(17, "dropzone", "move");
            builder.AddAttribute(18, "draggable", "true");
            builder.OpenElement(19, "ul");
            builder.AddAttribute(20, "class", "topic-selection-inner y-scrollable");
            builder.OpenElement(21, "div");
            builder.OpenElement(22, "p");
            builder.AddAttribute(23, "class", "reorder-text");
            builder.AddContent(24, _myResource["TopicPageMyTopicsListTitleLabel"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(25, "\r\n                ");

            builder.OpenComponent<SortableList<Topic>>(26);
            builder.AddAttribute(27, "Items", selectedTopics);
            // Dragging starts only from elements matching this selector, which is the hamburger
            // image added to each item below.
            builder.AddAttribute(28, "Handle", ".shortImage");
            // Reorders are passed to SortList as an (old index, new index) pair.
            builder.AddAttribute(29, "OnUpdate", EventCallback.Factory.Create<(int, int)>(this, SortList));
            builder.AddAttribute(30, "SortableItemTemplate", (RenderFragment<Topic>)(item => itemBuilder =>
            {
                itemBuilder.OpenElement(31, "li");
                itemBuilder.AddAttribute(32, "class", "my-topic-name-container");
                itemBuilder.OpenElement(33, "div");
                itemBuilder.AddAttribute(34, "class", "topic-name-group");
                itemBuilder.OpenElement(35, "img");
                itemBuilder.AddAttribute(36, "src", "Images/minusRed.svg");
                itemBuilder.AddAttribute(37, "class", "add-topic");
                // The minus image removes this chosen topic from the page list and the repository.
                itemBuilder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveSavedTopic(item)));
                itemBuilder.CloseElement();
                itemBuilder.AddMarkupContent(39, "\r\n                                ");
                itemBuilder.OpenElement(40, "p");
                itemBuilder.AddAttribute(41, "class", "topic-name-text");
                itemBuilder.AddContent(42, item.Name);
                itemBuilder.CloseElement();
                itemBuilder.CloseElement();
                itemBuilder.AddMarkupContent(43, "\r\n                            ");
                itemBuilder.AddMarkupContent(44, "<div><img src=\"Images/hamBurger.svg\" class=\"add-topic shortImage\"></div>");
                itemBuilder.CloseElement();
            }));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "topic-selection-main");
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "topic-selection-inner y-scrollable");
            // Each group writes a header with the master folder's name, followed by a row for each
            // of its available topics.
            foreach (var topicGroup in availableTopics)
            {
                builder.OpenElement(49, "p");
                builder.AddAttribute(50, "class", "topic-header-text");
                builder.AddContent(51, topicGroup.Name);
                builder.CloseElement();
                foreach (var topic in topicGroup.Topics)
                {
                    builder.OpenElement(52, "div");
                    builder.AddAttribute(53, "class", "topic-name-container");
                    builder.OpenElement(54, "img");
                    builder.AddAttribute(55, "src", "Images/plusRed.svg");
                    builder.AddAttribute(56, "class", "add-topic");
                    // The plus image adds this topic to the chosen list and removes it from the
                    // shown group.
                    builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddTopic(topic)));
                    builder.CloseElement();
                    builder.AddMarkupContent(58, "\r\n                            ");
                    builder.OpenElement(59, "p");
                    builder.AddAttribute(60, "class", "topic-name-text");
                    builder.AddContent(61, topic.Name);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.AddMarkupContent(62, "\r\n\r\n");
        // Emitted after the container; it hides the element with the sortable-ghost class and
        // keeps the sortable-fallback element fully opaque while an item is dragged.
        builder.AddMarkupContent(63, "<style>\r\n    ::deep .sortable-ghost {\r\n        visibility: hidden;\r\n    }\r\n\r\n    ::deep .sortable-fallback {\r\n        opacity: 1 !important;\r\n    }\r\n</style>");
    }

}
