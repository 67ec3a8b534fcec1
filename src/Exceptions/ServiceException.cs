/*
 * Factory for RestProtocolException instances covering the service's standard errors. Each method
 * pairs an HTTP status with a fixed or formatted message and sets no inner exception. Callers
 * throw the result, as WriteFileSystemFileToResponse does with NotFound.
 */
using System.ServiceModel.Web;
using System.Net;
using Microsoft.ServiceModel.Web;

namespace QPulseRestService.CoreServices.Exceptions
{
	public class ServiceException
	{
		public static WebProtocolException NotFound(string objectType, string identifier)
		{
			// For example, NotFound("attachment", "42") gives "Specified attachment (42) not found
			// or access denied.", so a missing item and a denied one get the same 404 text.
			string message = string.Format("Specified {0} ({1}) not found or access denied.", objectType, identifier);
			return new RestProtocolException(HttpStatusCode.NotFound, message, null);
		}

		public static WebProtocolException CustomNotFound(string message)
		{
			return new RestProtocolException(HttpStatusCode.NotFound, message, null);
		}

		public static WebProtocolException ServerError()
		{
			// string.Format with no arguments returns the fixed text unchanged.
			string message = string.Format("There was an internal service error.");
			return new RestProtocolException(HttpStatusCode.InternalServerError, message, null);
		}

		public static WebProtocolException ServerUnavailable()
		{
			string message = string.Format("The QPulse service is not available.");
			return new RestProtocolException(HttpStatusCode.ServiceUnavailable, message, null);
		}

		public static WebProtocolException UserNotAuthenticated(string username)
		{
			// A null username is formatted as an empty string, giving "User  could not be
			// authenticated".
			string message = string.Format("User {0} could not be authenticated", username);
			return new RestProtocolException(HttpStatusCode.Unauthorized, message, null);
		}

		public static WebProtocolException InvalidParameter(string parameterName, string validParameters)
		{
			string message = string.Format("The value supplied for {0} is invalid. {1}", parameterName, validParameters);
			return new RestProtocolException(HttpStatusCode.BadRequest, message, null);
		}

		/// <summary>
		/// Reports 400 Bad Request, the same status as InvalidParameter, with the caller's message
		/// passed through as given.
		/// </summary>
		public static WebProtocolException UnexpectedResult(string message)
		{
			return new RestProtocolException(HttpStatusCode.BadRequest, message, null);
		}

	}
}
