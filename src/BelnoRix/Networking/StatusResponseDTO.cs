/*
 * Status reply exposed through IHttpResponseStatus.
 */
using UnityLibrary.Network;

namespace BelnoRix.Networking
{
	public class StatusResponseDTO : IHttpResponseStatus
	{
		public string status { get; set; }
		public string errorMessage { get; set; }

		public string Code { get { return status; } }
		public string Message { get { return errorMessage; } }
		/// <summary>
		/// Success requires the exact, case-sensitive status "SUCCESS".
		/// </summary>
		public bool IsSuccessful { get { return !string.IsNullOrEmpty(status) && status.Equals("SUCCESS"); } }

	}
}
