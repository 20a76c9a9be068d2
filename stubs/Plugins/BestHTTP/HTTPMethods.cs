// Stand-in for the BestHTTP library's HTTPMethods: the HTTP verbs a request can use.
namespace BestHTTP
{
	public enum HTTPMethods
	{
		Get,
		Post,
		Put,
		Delete
	}
}
