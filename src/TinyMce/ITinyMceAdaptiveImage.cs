/*
 * Declares a contract that exposes one AdaptiveImage through a read-only property.
 */
using EPiServer.Shell;
using BrivoTra.Episerver.AdaptiveImages.Models;

namespace BrivoTra.Episerver.AdaptiveImages.TinyMce
{
	public interface ITinyMceAdaptiveImage
	{
		AdaptiveImage AdaptiveImage { get; }
	}
}
