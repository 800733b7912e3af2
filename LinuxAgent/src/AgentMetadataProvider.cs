namespace LinuxAgent
{
    using System;
    using AlveNix.Cag.Core.Agent.ExtensionPoints;

    /// <summary>
    /// The agent's product and version, as this assembly's attributes give them.
    /// </summary>
    public class AgentMetadataProvider : IAgentMetadataProvider
    {
        public string Product => AssemblyVersionInformation.AssemblyProduct;

        public string Version => AssemblyVersionInformation.AssemblyVersion;
    }
}
