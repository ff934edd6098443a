/*
 * Mirrors the Win32 elevation types returned for a token's elevation query.
 */
namespace CalviRio
{
	public enum TOKEN_ELEVATION_TYPE : uint
	{
		TokenElevationTypeDefault = 1,
		TokenElevationTypeFull    = 2,
		TokenElevationTypeLimited = 3
	}
}
