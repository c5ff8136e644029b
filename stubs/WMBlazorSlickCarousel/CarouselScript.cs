// Stands in for the WMBlazorSlickCarousel package (not served): loads the carousel's script module
// (wwwroot/wmbsc.js) once per carousel and calls into it.
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace WMBlazorSlickCarousel;

public sealed class CarouselScript(IJSRuntime js)
{
    private Task<IJSObjectReference> module;

    private Task<IJSObjectReference> Module()
        => module ??= js.InvokeAsync<IJSObjectReference>("import", "./_content/WMBlazorSlickCarousel/wmbsc.js").AsTask();

    public async Task Init<T>(ElementReference track, DotNetObjectReference<T> carousel, int start) where T : class
        => await (await Module()).InvokeVoidAsync("init", track, carousel, start);

    public async Task GoTo(ElementReference track, int index)
        => await (await Module()).InvokeVoidAsync("goTo", track, index, true);

    public async Task Dispose(ElementReference track)
        => await (await Module()).InvokeVoidAsync("dispose", track);
}
