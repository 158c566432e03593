// Stands in for ModernHttpClient's NativeMessageHandler: on this machine the platform's HTTP stack is .NET's own.
using System.Net.Http;

namespace ModernHttpClient
{
	public class NativeMessageHandler : HttpClientHandler
	{
	}
}
