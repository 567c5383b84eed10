// Namespaces that the using lines of the shared interfaces name (Add.Interfaces.cs, DeviceData.cs,
// ControlPointsData.cs, IPiiGABManager.cs, Template.cs, TemplateParameter.cs, QueryPlan.cs) and from
// which they take no type.

namespace Add.Database
{
}

namespace Add.Utils
{
}

namespace Add.Common.MTSync
{
}

namespace AXDR2.Serialization
{
}

namespace Add.Export.Remoting
{
}

namespace Add.MELTARIX.COSEM
{
}
