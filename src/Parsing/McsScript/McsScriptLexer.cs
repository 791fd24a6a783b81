namespace Fenvovan.LORRERIX.PostProcessor.Parsing.McsScript
{
    /// <summary>
    /// Hand-written part of the lexer that the build generates from McsScript.g4.
    /// </summary>
    public partial class McsScriptLexer
    {
    }
}
