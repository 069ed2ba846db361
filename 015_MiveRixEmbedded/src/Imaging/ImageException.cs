namespace MiveRix.Embedded.Imaging
{
	/// <summary>
	/// Class: ImageException
	/// Abstract: This is the exceptions for the imaging library.
	/// </summary>
	public partial class ImageException : System.Exception
	{
	}
}
