/*
 * Exposes client and matter values through two string getter methods.
 */
namespace dalveMex
{
    public interface ILuggageTagAttributes
    {
        string GetClient();
        string GetMatter();
    }
}
