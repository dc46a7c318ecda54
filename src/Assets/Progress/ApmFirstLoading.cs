/*
 * Marks the first launch of the Windows player, so that SendFirstLoadingLog forwards its error
 * code to LoaderNetworkAPM.SendLog only during that run.
 */
using Assets.Define;
using UnityEngine;

namespace Assets.Progress
{

    public class ApmFirstLoading
    {
        static bool mFirstLoading = false;

        /// <summary>
        /// On other platforms mFirstLoading stays false and nothing is sent. The flag is set only
        /// when neither preference key exists, and writing "_FirstLoadingDll" makes every later
        /// launch count as not first.
        /// </summary>
        public static void Init()
        {
            if (Application.platform == RuntimePlatform.WindowsPlayer)
            {
                if (!PlayerPrefs.HasKey("_FirstLoading"))
                {
                    if (!PlayerPrefs.HasKey("_FirstLoadingDll"))
                    {
                        mFirstLoading = true;
                        PlayerPrefs.SetInt("_FirstLoadingDll", 1);
                        PlayerPrefs.Save();
                        Debug.Log("首次加载Dll");
                    }
                    else
                    {
                        mFirstLoading = false;
                        Debug.Log("非首次加载Dll");
                    }
                }
                else
                {
                    mFirstLoading = false;
                    Debug.Log("非首次加载Dll");
                }
            }
        }

        public static void SendFirstLoadingLog(int errorCode, uint uid = 0, string delay = "0", string host = "", uint port = 0)
        {
            if (mFirstLoading)
                LoaderNetworkAPM.SendLog(errorCode, uid, delay, host, port);
        }
    }
}
