namespace Fenvovan.LORRERIX.PostProcessor
{
    /// <summary>
    /// Converts one post-processor file from its input path into its output path.
    /// </summary>
    public interface IPostProcessor
    {
        void Transform();
    }
}
