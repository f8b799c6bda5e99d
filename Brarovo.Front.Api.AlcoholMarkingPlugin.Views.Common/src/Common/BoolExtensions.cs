/*
 * Returns one of two shared boxed booleans, so repeated bool sets avoid allocating new boxes.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Common
{
    public static class BoolExtensions
    {
        private static readonly object TrueValue = true;
        private static readonly object FalseValue = false;

        public static object ToBoxedBool(this bool value) => value ? TrueValue : FalseValue;
    }
}
