/*
 * Lets page markup bind a property to a code snippet that is compiled into the page as written.
 */
using System.CodeDom;
using System.Web.UI;
using System.Web.Compilation;


namespace Flow.Common
{
    [ExpressionPrefix("Code")]    
    public class CodeExpressionBuilder : ExpressionBuilder
    {
        public override CodeExpression GetCodeExpression(BoundPropertyEntry entry, object parsedData, ExpressionBuilderContext context)
        {
            // No parsing happens here; the expression text is emitted verbatim.
            return new CodeSnippetExpression(entry.Expression);
        }
    }

}
