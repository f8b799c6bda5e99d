/*
 * Defines a result carrying a success flag and an error message.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    internal interface IOperationResult
    {
        bool Success { get; }
        string ErrorMessage { get; }
    }
}
