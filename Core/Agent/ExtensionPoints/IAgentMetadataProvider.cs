/*
 * The product name and version that AgentEngine logs at start.
 */
namespace AlveNix.Cag.Core.Agent.ExtensionPoints
{
    public interface IAgentMetadataProvider
    {
        string Product { get; }

        string Version { get; }
    }
}
