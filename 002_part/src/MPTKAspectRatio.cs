/// <summary>
/// Screen aspect ratios as short side to long side, e.g. ASPECT_3_4 for 768x1024.
/// </summary>
public enum MPTKAspectRatio
{
	ASPECT_3_4,
	ASPECT_2_3,
	ASPECT_10_16,
	ASPECT_3_5,
	ASPECT_9_16,
}
