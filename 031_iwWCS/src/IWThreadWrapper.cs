/*
 * Contract for starting work, either with no argument or with one object argument.
 */
namespace iwWCS
{
    public interface IWThreadWrapper
    {
        void Start();
        void Start(object parameter);
    }
}
