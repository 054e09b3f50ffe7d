/*
 * Declares two enums whose default value is None, and a delegate taking a string.
 */
namespace EmbeddedStore
{
	public enum ButtonEdge
	{
		None,
		Left,
		Right
	}
}
namespace EmbeddedStore
{
	public delegate void CatchExceptionDelegate(string exception);
}
namespace EmbeddedStore
{
	public enum WButtonState
	{
		None,
		Pressed,
		Down
	}
}
