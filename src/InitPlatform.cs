/*
 * Holds static flags for other code to read. Init records whether the app runs in the editor,
 * always sets IsRelease, and on a Windows player points PathDefine.mLocalPath at the streaming
 * assets folder.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class InitPlatform
{
	public static bool IsNoSDK = false;
	public static bool IsCDNDebug = false;
	public static bool IsRelease = false;
	public static bool IsBanShu = false;
	public static bool IsQDDebug = false;
	public static bool IsOffLine = false;
	public static bool IsEditor = false;
	public static bool IsWindows = false;

	public static void Init()
	{
		IsEditor = Application.isEditor;
        IsRelease = true;


		if (Application.platform == RuntimePlatform.WindowsPlayer)
		{
			Assets.Define.PathDefine.mLocalPath = Application.streamingAssetsPath;
		}
	}
}
