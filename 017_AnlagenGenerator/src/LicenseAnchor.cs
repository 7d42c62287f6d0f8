/// <summary>
/// Marks this assembly: PartialTrustCheck reads its attributes through this type.
/// </summary>
internal static class LicenseAnchor
{
}
