/*
 * Subclasses the main window; its constructor adds nothing beyond the base.
 */
namespace D0_MusicManager
{
    public class DesignTimeModData : MainWindow
    {
        public DesignTimeModData()
        {
        }
    }
}
