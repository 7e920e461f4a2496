// Stand-in for WPF's PresentationCore, so that the tests can compile src/MainModel.cs and run
// where WPF does not. It holds only the types MainModel.cs names and is never compiled into src/.
namespace System.Windows.Media
{
    public class Brush
    {
    }

    public static class Brushes
    {
        public static Brush Green { get; } = new Brush();
    }
}
