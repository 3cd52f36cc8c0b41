/*
 * Builds a JSON error report from device details plus the details of a failed request, and posts
 * it to the telemetry endpoint. InitBasicStruct adds the shared device fields to an object the
 * caller has already opened. SendReport opens that object, calls InitBasicStruct, appends url,
 * method, exception, body and type, closes the object and uploads the text as UTF-8.
 */
using UnityEngine;
using UnityEngine.Networking;
using SmartHTTP;
using LitJson;


namespace CrashJsonBuilder
{
	public class Helper
	{
		/// <summary>
		/// Writes only property/value pairs, so it must be called between WriteObjectStart and
		/// WriteObjectEnd. Graphics and processor details are packed into single
		/// semicolon-separated strings rather than nested objects.
		/// </summary>
		public static void InitBasicStruct(JsonWriter w)
		{
            w.WritePropertyName("uid");
			w.Write(Util.GetDeviceUUID());
			w.WritePropertyName("version");
			w.Write(UnityEngine.Application.version);
			w.WritePropertyName("os");
			w.Write(UnityEngine.SystemInfo.operatingSystem);
			w.WritePropertyName("graphics");
			w.Write("graphicsDeviceName:" + UnityEngine.SystemInfo.graphicsDeviceName + ";graphicsDeviceVersion:" + UnityEngine.SystemInfo.graphicsDeviceVersion + ";");
			w.WritePropertyName("processer");
			w.Write("processorType:" + UnityEngine.SystemInfo.processorType + ";processorFrequency:" + UnityEngine.SystemInfo.processorFrequency + ";processorCount:" + UnityEngine.SystemInfo.processorCount);
			w.WritePropertyName("systemMem");
			w.Write(UnityEngine.SystemInfo.systemMemorySize);
			w.WritePropertyName("graphicsMem");
			w.Write(UnityEngine.SystemInfo.graphicsMemorySize);
		}
	}
}

namespace SmartHTTP
{
	public class ErrorReporter
	{
		private const string reportTail = "launcher/errorReport";

		/// <summary>
		/// Posts the report straight to the telemetry server, not through SmartHTTP, whose own
		/// failure would report again.
		/// </summary>
		public static void SendReport(string rUrl, string rMethod, string rException, string rBody, int type = 1)
		{
			JsonWriter w = new JsonWriter();
			w.WriteObjectStart();
			CrashJsonBuilder.Helper.InitBasicStruct(w);
			w.WritePropertyName("url");
			w.Write(rUrl);
			w.WritePropertyName("method");
			w.Write(rMethod);
			w.WritePropertyName("exception");
			w.Write(rException);
			w.WritePropertyName("body");
			w.Write(rBody);
			w.WritePropertyName("type");
			w.Write(type);
			w.WriteObjectEnd();

			// The endpoint is ConstData.httpUrl followed by the reportTail constant. Send starts
			// the upload and returns; nothing here waits for the response or reads it.
			UnityWebRequest request = new UnityWebRequest(ConstData.httpUrl + reportTail, UnityWebRequest.kHttpVerbPOST);
			request.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(w.ToString()));
			request.uploadHandler.contentType = "application/json";
			request.Send();
		}
	}
}
