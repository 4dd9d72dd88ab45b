// Stand-in for the OLE picture type (stdole.IPictureDisp) that ribbon image callbacks return.
namespace stdole
{
	public interface IPictureDisp
	{
	}

	/// <summary>A picture handed to the ribbon: the image itself, as there is no OLE picture here.</summary>
	public class PictureDisp : IPictureDisp
	{
		public PictureDisp(System.Drawing.Image image)
		{
			Image = image;
		}

		public System.Drawing.Image Image { get; }
	}
}
