namespace VelnoMex.Shopify.Sage100Connect.OrderService.SData.Standard.Sdk.Models;

/// <summary>The ERP version the SData service reports.</summary>
public class BuildInfo
{
    public int Major { get; set; }
    public int Minor { get; set; }
    public int Revision { get; set; }
}

/// <summary>Answer of IsAlive; the reply itself is the sign of life.</summary>
public class IsAliveResponse
{
}

/// <summary>The merged order service assembly: its identity and, when uploaded, its Base64 content.</summary>
public class AssemblyInfo
{
    public string UniqueIdentifier { get; set; }
    public string OLVersion { get; set; }
    public string AssemblyVersion { get; set; }
    public string Hash { get; set; }
    public string AssemblyContent { get; set; }
}

/// <summary>A method argument as JSON text, tagged with its type's assembly-qualified name.</summary>
public class MethodParameter
{
    public string ParameterType { get; set; }
    public string ParameterValue { get; set; }
}

public class ExecuteMethodRequest
{
    public AssemblyInfo AssemblyInfo { get; set; }
    public string ClassName { get; set; }
    public string MethodName { get; set; }
    public MethodParameter Parameter { get; set; }
}

public class IsAssemblyPresentRequest
{
    public AssemblyInfo AssemblyInfo { get; set; }
}

/// <summary>Reply body of every SData service call: the HTML-encoded JSON result.</summary>
public class SDataResponse
{
    public string Result { get; set; }
}
