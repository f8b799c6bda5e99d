using System;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Converters
{
    /// <summary>
    /// Parses LambdaConverter's text expressions; System.Linq.Dynamic.Core does the work.
    /// </summary>
    internal static class DynamicExpression
    {
        /// <summary>
        /// One input, named "it" in the text, e.g. "it > 0".
        /// </summary>
        public static LambdaExpression ParseLambda(Type itType, Type resultType, string expression) =>
            DynamicExpressionParser.ParseLambda(itType, resultType, expression);

        /// <summary>
        /// Inputs named by the parameters, e.g. "x0 + x1".
        /// </summary>
        public static LambdaExpression ParseLambda(ParameterExpression[] parameters, Type resultType, string expression) =>
            DynamicExpressionParser.ParseLambda(parameters, resultType, expression);
    }
}
