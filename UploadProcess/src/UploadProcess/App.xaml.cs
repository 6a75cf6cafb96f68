namespace UploadProcess
{
    public partial class App : System.Windows.Application
    {
    }
}
