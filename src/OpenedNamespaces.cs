// Namespaces that some files open with a using directive but take no type from; each has a marker.

namespace JalririaDebug
{
	internal static class NamespaceMarker
	{
	}
}

namespace JalririaUnity
{
	internal static class NamespaceMarker
	{
	}
}

namespace Discover.Enhancements
{
	internal static class NamespaceMarker
	{
	}
}

namespace CompanyNameConst.Main
{
	internal static class NamespaceMarker
	{
	}
}
