/*
 * Declares an internal class in the helpers namespace that has no members.
 */
using System.Security.Cryptography;

namespace BrivoTra.Episerver.AdaptiveImages.Helpers
{
    internal class SimplerAes
    {
    }
}
