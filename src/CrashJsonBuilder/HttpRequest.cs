using UnityEngine;
using SmartHTTP;
using LitJson;


namespace CrashJsonBuilder
{
	public class Helper
	{
		public static void InitBasicStruct(JsonWriter w)
		{
            w.WritePropertyName("uid");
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
		public static void SendReport(string rUrl, string rMethod, string rException, string rBody, int type = 1)
		{
		}
	}
}
