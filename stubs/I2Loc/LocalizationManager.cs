// Stand-in for the I2 Localization namespace I2.Loc (imported, nothing used), written for this project; not the vendor's code.
namespace I2.Loc
{
	internal static class LocalizationManager
	{
	}
}
