/*
 * Hands locale initialization to the iwSecureSend resource initializer.
 */
namespace weldaVo.Work.FileUpload
{
	public static class ResourceInitializer
	{
		public static void InitializeLocale() => iwSecureSend.ResourceInitializer.InitializeLocale();
	}
}
