/*
 * Walks an ANTLR parse tree of a script and turns each top-level variable, function, struct and
 * class declaration into a CsBlockDefinition holding its kind, name and character span in the
 * source text. VisitProgram walks the program's direct children and hands each one to the matching
 * declaration override. Each override yields one definition and does not descend into the
 * declaration's body.
 */
using System.Collections.Generic;
using System.Linq;
using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;

namespace Fenvovan.LORRERIX.PostProcessor.Parsing.McsScript
{
    public enum TypeOfStructure
    {
        Function,
        Variable,
        Struct,
        Class,
    }


    public class CsBlockDefinition
    {
        /// <summary>
        /// Start and End are character offsets into the parsed input, from the first token's start
        /// to the last token's stop, both inclusive; "int a;" beginning at offset 10 gives Start 10
        /// and End 15.
        /// </summary>
        public int Start;
        public int End;
        public string Name;
        public TypeOfStructure TypeOfStructure;
        /// <summary>
        /// Argument list text, set only for functions; it stays null for the other kinds.
        /// </summary>
        public string Args;

        public override string ToString()
        {
            return $"{TypeOfStructure} {Name} ({Start} .. {End})";
        }
    }

    public class McsScriptVisitor : McsScriptBaseVisitor<IEnumerable<CsBlockDefinition>>
    {
        public override IEnumerable<CsBlockDefinition> VisitProgram([NotNull] McsScriptParser.ProgramContext context)
        {
            foreach (var child in context.children)
            {
                // Bare tokens directly under the program are skipped, so only rule nodes are
                // visited.
                if(child is ITerminalNode) continue;
                // Each declaration override yields exactly one definition, so First takes it; the
                // walk is lazy and runs only as the caller enumerates.
                yield return Visit(child).First();
            }
        }

        public override IEnumerable<CsBlockDefinition> VisitVariableDecleration([NotNull] McsScriptParser.VariableDeclerationContext context)
        {
            yield return new CsBlockDefinition()
            {
                TypeOfStructure = TypeOfStructure.Variable,
                Start = context.Start.StartIndex,
                End = context.Stop.StopIndex,
                Name = context.variable()[0].name().NAME().GetText()
            };
        }
        
        public override IEnumerable<CsBlockDefinition> VisitFunctionDecleration([NotNull] McsScriptParser.FunctionDeclerationContext context)
        {
            yield return new CsBlockDefinition()
            {
                TypeOfStructure = TypeOfStructure.Function,
                Start = context.Start.StartIndex,
                End = context.Stop.StopIndex,
                Args = context.args().GetText(),
                Name = context.name().NAME().GetText()
            };
        }
        
        public override IEnumerable<CsBlockDefinition> VisitStructDecleration([NotNull] McsScriptParser.StructDeclerationContext context)
        {
            yield return new CsBlockDefinition()
            {
                TypeOfStructure = TypeOfStructure.Struct,
                Start = context.Start.StartIndex,
                End = context.Stop.StopIndex,
                Name = context.name().NAME().GetText()
            };
        }
        
        public override IEnumerable<CsBlockDefinition> VisitClassDecleration([NotNull] McsScriptParser.ClassDeclerationContext context)
        {
            yield return new CsBlockDefinition()
            {
                TypeOfStructure = TypeOfStructure.Class,
                Start = context.Start.StartIndex,
                End = context.Stop.StopIndex,
                Name = context.name().NAME().GetText()
            };
        }
        
    }
}
