/*
 * Contract that LinkNrl uses to map a moniker's document or folder to where it now lives.
 */
using weldaVo.IWInterfaces;
namespace weldaVo.iwlnrl
{
	public interface INrlTranslator
	{
		NrlTranslationResult TranslateDocument(string database, string docNum, string docVer);
		NrlTranslationResult TranslateFolder(string database, string folderNum);
	}
}
