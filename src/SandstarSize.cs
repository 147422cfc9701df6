/// <summary>
/// Sandstar.SetSize maps these to light power 0.8, 1.5 and 2.1; only Large doubles the sprite
/// scale.
/// </summary>
public enum SandstarSize
{
	Small,
	Normal,
	Large,
}
