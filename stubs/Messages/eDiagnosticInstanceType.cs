// Stand-in for the product's diagnostics enums (outside code, global): instance types and
// subtypes whose sum names an agent instance.

/// <summary>Instance types; an agent instance id is INST_TYPE_AGENT plus its subtype.</summary>
public enum eDiagnosticInstanceType
{
    INST_TYPE_AGENT = 1000
}

public enum eDiagnosticInstanceSubType
{
    SubTypeAgentESX = 1,
    SubTypeAgentHyperv = 2,
    SubTypeAgentVCloudVirtualServer = 3
}
