/// <summary>
/// The tile script of a long tile (on the long-tile prefab's "blue_line" child); RectangleControl
/// tells long tiles from short ones by this type.
/// </summary>
public class LongRectangle : Rectangle
{
}
