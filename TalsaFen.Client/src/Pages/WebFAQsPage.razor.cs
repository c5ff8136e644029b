/*
 * Renders a static FAQ page: one fixed block of HTML inside an outer container div, followed by
 * the site footer component. The HTML is a compile-time constant, and the page injects no services
 * and reads no parameters. Every render therefore produces the same tree.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using TalsaFen.Client.Shared;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Client.Pages
{
    public class WebFAQsPage : ComponentBase
    {
        /// <summary>
        /// Raw HTML inserted as a single markup frame by AddMarkupContent, so it is not escaped and
        /// any components named in it are not instantiated. The relative contact-us links resolve
        /// against the document's base address, not the current page path. The two inner divs close
        /// inside this string, while the outer wrapper div is closed by BuildRenderTree after the
        /// footer.
        /// </summary>
        private const string FaqMarkup =
            "<div class=\"contact-container\"><div class=\"faq-section\"><h2>FAQs</h2>\r\n" +
            "<p class=\"question\">Q: I cannot view the digital magazine</p>\r\n" +
            "<p>The <strong>digital magazines</strong> are best viewed on the latest browser versions. If you're using a browser which is not up-to-date please update it. If you are still experiencing problems try switching browsers.</p>\r\n" +
            "<p class=\"question\">Q: I am told I am unauthorised</p>\r\n" +
            "<p>Please check your subscription details with <a href=\"mailto:customer.care@magazines.example\">customer.care@magazines.example</a></p>\r\n" +
            "<p class=\"question\">Q: Can I print the pages?</p>\r\n" +
            "<p>Yes, you can print pages by using the print icon at the top of the WebViewer, this will print the article you are on.</p>\r\n" +
            "<p class=\"question\">Q: Can I forward on this magazine to my colleagues?</p>\r\n" +
            "<p>No. Access to the digital magazines and archives are available for individual subscriber’s only. We do monitor subscriber logins and will take action against any subscribers who are sharing access with others, including cancelling their access without notice or recompense. Individual downloads of PDFs are also watermarked to protect our copyright and we will cancel the subscription of the account should we discover a watermarked PDF has been shared with third parties.</p>\r\n" +
            "<p class=\"question\">Q: Can I read my digital magazine on more than one machine?</p>\r\n" +
            "<p>Yes. Your account will permit you to log in from any computer or tablet device. Just be aware that in order to protect our material we do monitor logins and receive reports on any abnormal behavior. So please use this flexibility only for your own personal use and abuse of the privileges will be detected and accounts deactivated where we suspect abuse.</p>\r\n" +
            "<p class=\"question\">Q: Is an iPad or other tablet app available?</p>\r\n" +
            "<span>Yes. Download the iOS app <a href=\"https://apps.example/ios\">here</a> and Android <a href=\"https://apps.example/android\">here</a></span>\r\n" +
            "<p class=\"question\">Q: Still need assistance?</p>\r\n" +
            "<p>Please <a href=\"contact-us\">contact us</a></p></div>\r\n" +
            "<div class=\"assistance-box\"><h3>Still need assistance?</h3>\r\n" +
            "<p>Please <a href=\"contact-us\">Contact Us</a></p></div></div>\r\n";

        /// <summary>
        /// The tree is built by hand rather than from Razor markup. Each call site keeps a fixed
        /// sequence number (0 to 3) so the renderer can match frames between renders. A new frame
        /// needs its own number.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "contact-container-main");
            builder.AddMarkupContent(2, FaqMarkup);
            // The footer gets no parameters, so it renders with its own defaults, inside the
            // wrapper and after the FAQ markup.
            builder.OpenComponent<WebFooter>(3);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
