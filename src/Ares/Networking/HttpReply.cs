/*
 * Pairs a request result with a reply body. Success replies carry an optional body; unhandled
 * replies carry a fixed DATA_NOT_FOUND JSON body and a 404 result unless one is given.
 */
namespace LansaLix.Ares.Networking
{
	public struct HttpReply
	{
		private static readonly string errorBody = "{\"key\": \"DATA_NOT_FOUND\"}";
		
		public RequestResult result;
		public string replyBody;

		public static HttpReply CreateUnhandled()
		{
			return  new HttpReply { result = RequestResult.CreateError("DATA_NOT_FOUND", 404), replyBody = errorBody };
		}
		
		public static HttpReply CreateUnhandled(RequestResult result)
		{
			return  new HttpReply { result = result, replyBody = errorBody };
		}
		
		public static HttpReply CreateSuccess(string replyBody = "")
		{
			return  new HttpReply { result = new RequestResult(true), replyBody = replyBody };
		}
	}
}
