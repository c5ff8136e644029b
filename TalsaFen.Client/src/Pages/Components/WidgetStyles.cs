/*
 * Turns widget style models into inline CSS style elements. OnInitializedAsync builds one block
 * for WidgetStyle under the class general and one block for each name in classNames.
 * BuildRenderTree renders them all from one accumulated fragment. Blocks come out in the order
 * they were added, so under normal CSS cascading a later block for the same class overrides an
 * earlier one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using MudBlazor;
using TalsaFen.Core.Languages;
using TalsaFen.Core.Models;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Client.Pages.Components
{
    public class WidgetStyles : ComponentBase
    {
        #region
        /// <summary>
        /// Styles for the general class; its properties are read when the fragment renders, not
        /// when the block is queued.
        /// </summary>
        [Parameter]
        public WidgetStyleModel WidgetStyle { get; set; }

        [Parameter]
        public List<WidgetStyleModel> ComponentStyles { get; set; }

        /// <summary>
        /// CSS class names, each used as the selector of one block.
        /// </summary>
        [Parameter]
        public List<string> classNames { get; set; }
        /// <summary>
        /// Multicast delegate that starts at null; each GenerateStyleSheet call appends one more
        /// style block with +=.
        /// </summary>
        private RenderFragment styles;

        #endregion

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddContent(0, styles);
        }

        protected override async Task OnInitializedAsync()
        {
            // Reset first so the fragment holds only the blocks built in this pass.
            styles = null;
            GenerateStyleSheet(WidgetStyle, "general");

            var index = 0;
            foreach (var item in classNames)
            {
                // Class names and styles are paired by position, so ComponentStyles needs at least
                // as many entries as classNames. With ["title","body","title"] the third block
                // takes ComponentStyles[2].
                GenerateStyleSheet(ComponentStyles.ToArray()[index++], item);
            }
        }

        /// <summary>
        /// Writes the style's properties as declarations in a fixed order, with CSS punctuation
        /// added as markup and the values as text. For name "title" with Color "red" the block
        /// opens with ".title {" and contains "color: red;". A null property leaves an empty
        /// declaration such as "color: ;", which browsers drop as invalid.
        /// </summary>
        private void GenerateStyleSheet(WidgetStyleModel style, string name)
        {
            styles += sheet =>
            {
                sheet.OpenElement(1, "style");
                sheet.AddMarkupContent(2, "\n.");
                sheet.AddContent(3, name);
                sheet.AddMarkupContent(4, " {\n  background-color: ");
                sheet.AddContent(5, style.BackgroundColor);
                sheet.AddMarkupContent(6, ";\n  color: ");
                sheet.AddContent(7, style.Color);
                sheet.AddMarkupContent(8, ";\n  font-size: ");
                sheet.AddContent(9, style.FontSize);
                sheet.AddMarkupContent(10, ";\n  background-color: ");
                sheet.AddContent(11, style.BackgroundColor);
                sheet.AddMarkupContent(12, ";\n  font-family: ");
                sheet.AddContent(13, style.FontFamily);
                sheet.AddMarkupContent(14, ";\n  font-weight: ");
                sheet.AddContent(15, style.FontWeight);
                sheet.AddMarkupContent(16, ";\n  font-style: ");
                sheet.AddContent(17, style.FontStyle);
                sheet.AddMarkupContent(18, ";\n  text-decoration: ");
                sheet.AddContent(19, style.TextDecoration);
                sheet.AddMarkupContent(20, ";\n  margin: ");
                sheet.AddContent(21, style.Margin);
                sheet.AddMarkupContent(22, ";\n  height: ");
                sheet.AddContent(23, style.Height);
                sheet.AddMarkupContent(24, ";\n  text-align: ");
                sheet.AddContent(25, style.TextAlign);
                sheet.AddMarkupContent(26, ";\n  padding: ");
                sheet.AddContent(27, style.Padding);
                sheet.AddMarkupContent(28, ";\n  width: ");
                sheet.AddContent(29, style.Width);
                sheet.AddMarkupContent(30, ";\n  border-color: ");
                sheet.AddContent(31, style.BorderColor);
                sheet.AddMarkupContent(32, ";\n  border-radius: ");
                sheet.AddContent(33, style.BorderRadius);
                sheet.AddMarkupContent(34, ";\n  border-width: ");
                sheet.AddContent(35, style.BorderWidth);
                sheet.AddMarkupContent(36, ";\n  box-shadow: ");
                sheet.AddContent(37, style.BoxShadow);
                sheet.AddMarkupContent(38, ";\n  min-height: ");
                sheet.AddContent(39, style.MinHeight);
                sheet.AddMarkupContent(40, ";\n  background-image: ");
                sheet.AddContent(41, style.BackgroundImage);
                sheet.AddMarkupContent(42, ";\n}\n");
                sheet.CloseElement();
            };
        }
    }
}
