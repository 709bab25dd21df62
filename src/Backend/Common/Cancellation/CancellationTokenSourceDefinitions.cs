/*
 * Defines the fixed three-level hierarchy of token source definitions: root, API operations whose
 * parent is root, and user operations whose parent is the API operation id. GetParentDefinition
 * maps these id constants back to these shared instances.
 */
namespace Sydenor.Backend.Common.Cancellation
{
    public static class CancellationTokenSourceDefinitions
    {
        public const string RootTokenSourceId = "Root";
        public const string ApiOperationTokenSourceId = "OperationTokenSource";
        public const string AuthApiOperationTokenSourceId = "UserOperationTokenSource";

        public static readonly TokenSourceDefinition OperationTokenDefinition = new TokenSourceDefinition(ApiOperationTokenSourceId, RootTokenSourceId);
        public static readonly TokenSourceDefinition UserOperationTokenDefinition = new TokenSourceDefinition(AuthApiOperationTokenSourceId, ApiOperationTokenSourceId);
        public static readonly TokenSourceDefinition RootTokenDefinition = new TokenSourceDefinition(RootTokenSourceId);
    }
}
