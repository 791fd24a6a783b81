namespace Fenvovan.LORRERIX.PostProcessor
{
    /// <summary>
    /// The window as the Presenter sees it.
    /// </summary>
    public interface IView
    {
        /// <summary>
        /// Empties the shown log; the Presenter calls it from its worker thread.
        /// </summary>
        void ClearLog();
    }
}
