using System;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using TracerX;

namespace Melretro.CoreServices.Helpers
{
	public static class Misc
	{
		/// <summary>
		/// search for a the serachFor in the searchWithin collection, starting the the startIndex.
		/// </summary>
		/// <param name="searchWithin">the array to search for</param>
		/// <param name="serachFor">the value to look for</param>
		/// <param name="startIndex">the most-left index to start the search from</param>
		/// <returns>the location of the serachFor in searchWithin, -1 if not found</returns>
		public static int IndexOf(byte[] searchWithin, byte[] serachFor, int startIndex)
		{
			// Finds the first position at or after startIndex where the whole of serachFor
			// appears. serachFor must hold at least one byte, or serachFor[0] throws. Example:
			// [2,3] in [1,2,2,3] from 0 first tries index 1, fails on the second byte, retries at
			// 2 and returns 2.
			int matchedCount = 0;

			//find the first byte in the searchWithin, using the startIndex
			var index = Array.IndexOf(searchWithin, serachFor[0], startIndex);

			//if we found the first one (index !=-1), we have found first match
			if (index != -1)
			{
				// A match that starts near the end but would run past the last byte ends the loop
				// and returns -1.
				while (index + matchedCount < searchWithin.Length)
				{
					if (searchWithin[index + matchedCount] == serachFor[matchedCount])
					{
						//still match. 
						++matchedCount;

						//if matched all, the end the search
						if (matchedCount == serachFor.Length) { return index; }
					}
					else
					{
						//found the first byte, but the others did not match. continue the search right after it
						index = Array.IndexOf(searchWithin, serachFor[0], index + 1);
						if (index == -1) { return -1; }
						// Restart the comparison from the first pattern byte at the new candidate.
						matchedCount = 0;
					}
				}
			}//first match
			return -1;
		}//eof IndexOf

		/// <summary>
		/// converts the stream to byte array
		/// </summary>
		/// <param name="stream"></param>
		/// <returns></returns>
		public static byte[] ToByteArray(Stream stream)
		{
			// Reads from the stream's current position until Read returns 0. The stream is neither
			// rewound nor disposed here.
			var buffer = new byte[32768];
			int read;
			using (var ms = new MemoryStream())
			{
				while ((read = stream.Read(buffer, 0, buffer.Length)) > 0) { ms.Write(buffer, 0, read); }
				return ms.ToArray();
			}//using
		}//eof ToByteArray

		public static string GetInnerExceptionMessage(SoapException ex)
		{
			return string.Format("Exception message:{0}\nInnerException:{1}"
													, ex.Message
													, ex.InnerException == null ? "none" : ex.InnerException.Message
													);
		}//GetInnerExceptionMessage

		public static void ResetOutgoingResponse()
		{
			// Needs a current WCF web operation context. Status and description go back to 200
			// with no custom description.
			var outResponse = WebOperationContext.Current.OutgoingResponse;
			outResponse.StatusCode = HttpStatusCode.OK;
			outResponse.StatusDescription = null;
		}//eof ResetOutgoingResponse

	}
}
