/*
 * Sends error-code logs as form posts to an APM endpoint. A lazily created shared instance holds
 * the server, uid and device fields, which the instance or static setters fill in. SendErrorCode,
 * or the static SendLog, builds the form body from those fields and hands it to a new
 * UnicomProxyItem, whose Run posts it on a thread-pool thread. When the host name can't be
 * resolved, the item asks an HTTP DNS service for an IP and posts once more through that IP as a
 * proxy on port 80.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using UnityEngine;
using System.Text.RegularExpressions;

public class LoaderNetworkAPM
{
	private static LoaderNetworkAPM mInstance;

	private Action mCallBack;
	private string mName;
	private string mHost;
	private uint iPort; // 端口号
	private string iUid; // uId
	private uint iServer;

	// 额外参数
	private string mDeviceId; // 设备id
	private string mOSName;
	private string mOSVertion; // 系统版本
	private string mMNO; // 运营商
	private string mNM; // 网络类型
	private string mDeviceName; // 机型

	/// <summary>
	/// Creates the shared instance on the first call. gameName, which defaults to "tymy" when
	/// empty, is stored only then, so names passed on later calls are ignored.
	/// </summary>
	public static LoaderNetworkAPM Instance (string gameName = "")
	{
		if (mInstance == null)
		{
			if(string.IsNullOrEmpty(gameName))
				gameName = "tymy";

			mInstance = new LoaderNetworkAPM() ;
			mInstance.mName = gameName;
		}
		return mInstance;
	}

	public void SetHostAndPort(string host, uint port)
	{
		mHost = host;
		iPort = port;
	}

	public void SetUID(string uid)
	{
		iUid = uid;
	}

	public void SetServer(uint server)
	{
		iServer = server;
	}

	public void SetDevice(string did)
	{
		mDeviceId = did;
	}

	public void SetOSName(string os)
	{
		mOSName = os;
	}

	public void SetOSVertion(string osv)
	{
		mOSVertion = osv;
	}

	public void SetMNO(string mno)
	{
		mMNO = mno;
	}

	public void SetNM(string nm)
	{
		mNM = nm;
	}

	public void SetDeviceName(string device)
	{
		mDeviceName = device;
	}

	/// <summary>
	/// Each static setter writes straight into the shared instance's field and creates the instance
	/// first if needed.
	/// </summary>
	public static void SetUIDStatic(string uid)
	{
		Instance("tymy").iUid = uid;
	}

	public static void SetServerStatic(uint server)
	{
		Instance("tymy").iServer = server;
	}

	public static void SetDeviceStatic(string did)
	{
		Instance("tymy").mDeviceId = did;
	}

	public static void SetOSNameStatic(string os)
	{
		Instance("tymy").mOSName = os;
	}

	public static void SetOSVertionStatic(string osv)
	{
		Instance("tymy").mOSVertion = osv;
	}

	public static void SetMNOStatic(string mno)
	{
		Instance("tymy").mMNO = mno;
	}

	public static void SetNMStatic(string nm)
	{
		Instance("tymy").mNM = nm;
	}

	public static void SetDeviceNameStatic(string device)
	{
		Instance("tymy").mDeviceName = device;
	}

	/// <summary>
	/// Static entry point that reports through the shared instance with no callback.
	/// </summary>
	public static void SendLog(int errorCode, uint uid = 0, string delay = "0", string host = "", uint port = 0)
	{
		Instance("tymy").SendErrorCode(errorCode, uid, delay, host, port);
	}

	/// <summary>
	/// Each call replaces the stored callback. A uid of 0 keeps the previously set uid; any other
	/// value overwrites it and stays in effect for later sends.
	/// </summary>
	public void SendErrorCode(int errorCode, uint uid = 0, string delay = "0", string host = "", uint port = 0, Action callback = null)
	{
		mCallBack = callback;
		iUid = uid == 0 ? iUid : uid.ToString();
		UnicomProxyItem proxy = new UnicomProxyItem();
		// The body is built here, so setter calls made after this point don't change a send
		// already under way. The delay text is sent as code_msg.
		proxy.mPostData = mInstance.PostData(errorCode, delay);
		proxy.iErrorCode = errorCode;
		proxy.mErrorData = delay;
		proxy.mCallBack = mCallBack;
		proxy.Run();
	}

	/// <summary>
	/// Every pair, including the first, starts with "&amp;", and unset fields give empty values.
	/// log_time is local time written as 14 digits, from year down to second.
	/// </summary>
	private string PostData(int iErrorCode, string mErrorData)
	{
		DateTime nowTime = System.DateTime.Now;
		StringBuilder sb = new StringBuilder();
		sb.AppendFormat("&server_id={0}", mInstance.iServer);
		sb.AppendFormat("&uid={0}", mInstance.iUid);
		sb.AppendFormat("&log_time={0}", nowTime.ToString("yyyyMMddHHmmss"));
		sb.AppendFormat("&code={0}", iErrorCode);
		sb.AppendFormat("&code_msg={0}", mErrorData);
		sb.AppendFormat("&did={0}", mInstance.mDeviceId);
		sb.AppendFormat("&device_name={0}", mInstance.mDeviceName);
		// game_version and device are fixed; setters do not change them.
		sb.AppendFormat("&game_version={0}", 0);
		sb.AppendFormat("&device={0}", "android");
		sb.AppendFormat("&os={0}", mInstance.mOSName);
		sb.AppendFormat("&os_version={0}", mInstance.mOSVertion);
		sb.AppendFormat("&Mno={0}", mInstance.mMNO);
		sb.AppendFormat("&Nm={0}", mInstance.mNM);
		return sb.ToString();
	}

	public class UnicomProxyItem
	{
		private string _postData;

		public string mPostData;
		public int iErrorCode;
		public string mErrorData;
		public Action mCallBack;

		private HttpWebRequest mRequest;
		private bool isDNS;

		private string mUrl = "http://apm.example/api/apm/YOUR_APP_ID";
		public static string mDNS = "http://119.29.29.29/d?dn=apm.example";

		/// <summary>
		/// HttpWebRequest.Timeout is in milliseconds, so each request waits up to 50 seconds.
		/// </summary>
		private int timeout = 50000;
		#region NoProxy
		/// <summary>
		/// Posts mPostData as a form body and reads the response text. Only a reply of exactly "1"
		/// is logged as success. Web errors are caught and logged, but other exceptions are not
		/// caught here.
		/// </summary>
		private void Commit(WebProxy proxy = null)
		{
			string retstr = string.Empty;
			string DNS_IP = string.Empty;

			try
			{
				HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(mUrl);
				httpReq.Method = "POST";
				httpReq.Timeout = timeout;
				httpReq.ContentType = "application/x-www-form-urlencoded";
				httpReq.ServicePoint.Expect100Continue = false;
				if (proxy != null)
				{
					httpReq.Proxy = proxy;
				}
				byte[] bs = System.Text.Encoding.UTF8.GetBytes(mPostData);
				httpReq.ContentLength = bs.Length;
				Stream stream = httpReq.GetRequestStream();
				stream.Write(bs, 0, bs.Length);
				stream.Close();

				using (WebResponse httpResp = httpReq.GetResponse())
				{
					stream = httpResp.GetResponseStream();
					StreamReader sr = new StreamReader(stream);
					retstr = sr.ReadToEnd();
					sr.Close();
					stream.Close();
					httpResp.Close();
				}
			}
			catch (WebException e)
			{
				// An error status comes with a response that holds the connection until closed.
				e.Response?.Close();
				string status = string.Format("APM-DNS Status:{0} ", e.Status);
				Debug.Log("<color=red>" + status + "</color>");
				// The retry happens only on the first attempt, where proxy is null, so the proxied
				// call can't retry again. A "0" from DnsGet means no usable IP, and then there is
				// no retry.
				if (e.Status == WebExceptionStatus.NameResolutionFailure && proxy == null)
				{
					isDNS = true;
					DNS_IP = DnsGet("apm.example");
					if (!DNS_IP.Equals("0") )
					{
						Debug.Log("<color=red>APM-DNS IP: " + DNS_IP + "</color>");
						WebProxy WebPrx = new WebProxy(DNS_IP, 80);
						Commit(WebPrx);
					}
				}
			}


			if (retstr.Equals("1"))
			{
				Debug.Log("<color=red>APM commit success!</color>");
			}
			
		}
		//DNS IP
		private string DnsGet(string doMain)
		{
			// Fetches the DNS reply, splits it on ";" and returns the first entry if the IPv4
			// pattern occurs in it, otherwise "0". Any exception also gives "0". For a reply
			// "a;b", the result is "a" when a holds a dotted quad.
			string IP = string.Empty;
			string[] iparr = new string[0];

			// Each octet alternative covers 250–255, 200–249 or 0–199. IsMatch is unanchored, so
			// the pattern may appear anywhere in the entry.
			string regEX = "((2[0-4]\\d|25[0-5]|[01]?\\d\\d?)\\.){3}(2[0-4]\\d|25[0-5]|[01]?\\d\\d?)";

			Regex rx = new Regex(regEX);

			try
			{
				HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(mDNS);
				httpReq.Method = "GET";
				httpReq.Timeout = timeout;
				using (WebResponse httpResp = httpReq.GetResponse())
				{
					StreamReader sr = new StreamReader(httpResp.GetResponseStream(), Encoding.UTF8);
					string retData = sr.ReadToEnd();
					iparr = retData.Split(';');
					sr.Close();
					httpResp.Close();
				}

				IP = rx.IsMatch(iparr[0]) ? iparr[0] : "0";
			}
			catch (Exception e)
			{
				(e as WebException)?.Response?.Close();
				return "0";
			}
			return IP;
		}

		//请求失败时回告服务端
		private void PostAPMFail(string retip,string err_msg,int apmCode)
		{
			// Builds a copy of the body with code and code_msg swapped by plain text replacement;
			// for iErrorCode 1020 and apmCode 7, "&code=1020" becomes "&code=7". The request goes
			// through retip on port 80, and no response is read.
			string _postdata = mPostData;
			_postdata = _postdata.Replace("&code=" + iErrorCode, "&code=" + apmCode);
			_postdata = _postdata.Replace("&code_msg=" + mErrorData, "&code_msg=" + err_msg);

			HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(mUrl);
			httpReq.Proxy = new WebProxy(retip, 80);
			httpReq.Method = "POST";
			httpReq.Timeout = timeout;
			httpReq.ContentType = "application/x-www-form-urlencoded";

			byte[] bs = System.Text.Encoding.UTF8.GetBytes(_postdata);
			httpReq.ContentLength = bs.Length;
			Stream stream = httpReq.GetRequestStream();
			stream.Write(bs, 0, bs.Length);
			stream.Close();
		}
		#endregion

		public void Run()
		{
			// Resets the DNS flag before each run of the same item.
			isDNS = false;
			Asyncdelegate async = new Asyncdelegate(Commit);
			// Commit runs on a thread-pool thread; Run returns at once with no result, and the
			// callback, if any, runs on that thread when Commit ends.
			async.BeginInvoke(null, result => { if (mCallBack != null) mCallBack(); }, async);
		}

		private delegate void Asyncdelegate(WebProxy proxy);
	}

}
