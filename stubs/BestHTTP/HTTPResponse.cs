// Stand-in for BestHTTP's HTTPResponse (the answer of an HttpClient request).
using System.Text;

namespace BestHTTP
{
	public class HTTPResponse
	{
		private string dataAsText;

		internal HTTPResponse(int statusCode, string message, byte[] data)
		{
			StatusCode = statusCode;
			Message = message ?? string.Empty;
			Data = data;
		}

		public int StatusCode { get; private set; }
		public string Message { get; private set; }
		public byte[] Data { get; private set; }

		/// <summary>
		/// 2xx, and 304 (not modified).
		/// </summary>
		public bool IsSuccess
		{
			get { return (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304; }
		}

		public string DataAsText
		{
			get
			{
				if (Data == null)
				{
					return string.Empty;
				}
				return dataAsText ?? (dataAsText = Encoding.UTF8.GetString(Data));
			}
		}
	}
}
