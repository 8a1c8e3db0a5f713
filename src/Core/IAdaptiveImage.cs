/*
 * Declares a contract for any type exposing one AdaptiveImage value.
 */
using BrivoTra.Episerver.AdaptiveImages.Models;

namespace BrivoTra.Episerver.AdaptiveImages.Core
{
    public interface IAdaptiveImage
    {
        AdaptiveImage AdaptiveImage { get; }
    }
}
