using System.Windows;

namespace Fenvovan.LORRERIX.PostProcessor
{
    public partial class App : Application
    {
    }
}
