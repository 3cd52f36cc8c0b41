/*
 * Posts small JSON status reports to addresses under ConstData.httpUrl through SmartHTTP
 * coroutines. Awake stores the instance in the static manager, which other components use to send
 * reports and to host coroutines.
 */
using UnityEngine;
using LitJson;
using SmartHTTP;
using System.Text;
using Newtonsoft.Json;

public class NetworkController : MonoBehaviour {
    

    public static NetworkController manager = null;

    void Awake()
    {
        manager = this;
    }

	/// <summary>
	/// Json.NET serializes it as an object with result, code and error fields, e.g.
	/// {"result":"error","code":"600","error":"No Net Connect"}.
	/// </summary>
	public class NetData 
	{
		public string result;
        public string code;
        public string error;
        public NetData(string result,string code,string error) 
		{
            this.result = result;
            this.code = code;
            this.error = error;
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
	}
    
	public void SendDataToServerWithoutParam(string urlTail)
    {
        // Sends the text null as the body and ignores the response.
        byte[] bytes = Encoding.UTF8.GetBytes("null");
        StartCoroutine(SmartHTTP.SmartHTTP.POST(ConstData.httpUrl+ urlTail, "", bytes, (JsonData dt) =>
        {
            
        }, null, null));

    }
    /// <summary>
    /// callback runs from both result handlers passed to POST, so callers continue whether or not
    /// the report succeeds; null means no follow-up.
    /// </summary>
    public void SendDataToServerWithParamEx(string urlTail,NetData data, Util.NoneParamFunction callback = null)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(data.ToString());
        StartCoroutine(SmartHTTP.SmartHTTP.POST(ConstData.httpUrl+ urlTail, "", bytes, (JsonData d) =>
        {
			if (callback != null)
			{
                callback();
            } 
            return;

        }, (long d) => { 
			if (callback!=null)
			{
                callback();
            }

            return;
        }, null));

    }
    private static void sp(JsonData dt)
    {

    }
}
