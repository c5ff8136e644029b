// Stands in for the WMBlazorSlickCarousel package (not served): the carousel options the callers set,
// with slick's defaults.
namespace WMBlazorSlickCarousel.WMBSC;

public class WMBSCInitialSettings
{
    public bool arrows { get; set; } = true;
    public bool dots { get; set; }
    public string dotsClass { get; set; } = "slick-dots";
    public bool infinite { get; set; } = true;
    public int initialSlide { get; set; }
    public bool rtl { get; set; }
    public int slidesToShow { get; set; } = 1;
    public int slidesToScroll { get; set; } = 1;
}
