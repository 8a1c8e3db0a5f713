using System; // do not add more namespaces. We want this file to be able to be shared.

namespace BrivoTra.Episerver.AdaptiveImages.Licensing
{
	/// <summary>
	/// These constants must me present in the client license file.
	/// </summary>
	internal enum AddonLicenseType : int
	{
		/// <summary>
		/// Tiers rise in steps of 100, so a higher value means a larger licence.
		/// </summary>
		None = 0,
		Developer = 100,
		Basic = 200,
		Standard = 300,
		Enterprise = 400
	}
}
