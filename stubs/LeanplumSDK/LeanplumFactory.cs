// Stand-in for the Leanplum Unity SDK's platform objects and factories (LeanplumSDK), written for this project; not the vendor's code.
namespace LeanplumSDK
{
	public abstract class LeanplumSDKObject
	{
	}

	public class LeanplumAndroid : LeanplumSDKObject
	{
	}

	public static class LeanplumFactory
	{
		public static LeanplumSDKObject SDK { get; set; }
	}

	public interface ISocketUtils
	{
	}

	public class SocketUtils : ISocketUtils
	{
	}

	public static class SocketUtilsFactory
	{
		public static ISocketUtils Utils { get; set; }
	}
}
