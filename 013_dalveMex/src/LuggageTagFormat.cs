/*
 * Tag layouts: FIDOnly 0, ClientMatterOnly 1, ClientMatterWithFID 2.
 */
namespace dalveMex
{
    public enum LuggageTagFormat
    {
        FIDOnly = 0,
        ClientMatterOnly = 1,
        ClientMatterWithFID,
    }
}
