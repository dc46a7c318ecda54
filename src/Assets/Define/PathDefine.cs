/*
 * Holds the local, streaming and CDN path roots, and derives the CDN host name and its first
 * resolved address from the CDN URL.
 */
using UnityEngine;

namespace Assets.Define
{
    public class PathDefine
    {
        // 本地路径
        public static string mLocalPath = Application.persistentDataPath;

        //本地资源路径
        public static string mStreamingPath = Application.streamingAssetsPath;

        //CDN路径
        public static string mCDNPath;

		public static string GetCDNName()
		{
			if (string.IsNullOrEmpty(mCDNPath))
				return string.Empty;

			int i = mCDNPath.IndexOf("//");
			if (i == -1) return string.Empty;	
			if (i + 2 >= mCDNPath.Length) return string.Empty;
			
			string s = mCDNPath.Substring(i + 2);
			i = s.IndexOf("/");
			if (i == -1) return string.Empty;	
			s = s.Substring(0, i);

			return s;
		}

		public static string GetCDNIP()
		{
			string hostname = GetCDNName() ;
			try
			{
				System.Net.IPHostEntry ip = System.Net.Dns.GetHostByName(hostname);
				System.Net.IPAddress[] iparr = ip.AddressList;
				return iparr[0].ToString();
			}
			catch (System.Exception)
			{
				// On any lookup failure this returns a message ending in the host name instead of
				// an address.
				return "找不到指定的Host:" + hostname;
			}
		}
    }
}
