/*
 * Three choices for image conversion, with Ask as the zero default.
 */
namespace BrivoTra.Episerver.AdaptiveImages.TinyMce
{
	public enum ImageConversionBehavior
	{
		Ask = 0,
		AlwaysConvert = 1,
		NeverConvert  = 2
	}
}
