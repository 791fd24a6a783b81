namespace Fenvovan.LORRERIX.PostProcessor.Parsing.McsScript
{
    /// <summary>
    /// Empty; the type name differs from the file name.
    /// </summary>
    internal class MscScriptLexer
    {
    }
}
