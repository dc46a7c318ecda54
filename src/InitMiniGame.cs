/*
 * Picks, from AppId and MiniGameId, the text placed in LoadingUI.mStrBanHaoLeft and
 * mStrBanHaoRight. LoadingUI.Init reads these strings, so this must run before it. AppId 1 sets a
 * fixed left string. AppIds 2 and 3, and 4 and 6 when MiniGameId is positive, pass the choice to
 * UpdateMiniGameBanhao. Other AppIds leave both strings as they were.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class InitMiniGame
{
	public static int AppId = 0;
	public static int MiniGameId = 0;
	public static string MiniGameName = string.Empty;

	public static void Init()
    {
        switch (AppId)
        {
            case 0:
            {
                break;
            }
            case 1:
            // Only the left string is set here; the right one keeps its previous value.
            Assets.ui.LoadingUI.mStrBanHaoLeft = "出版服务单位:示例公司\r\n著作权人:示例公司\r\n" +
            "软著证件号:2018SR038317\r\n出版物号:ISBN 978-7-498-05126-4\r\n审批文号:新广出审[2018]1795号";
                break;
            case 2:
            case 3:
            {
                UpdateMiniGameBanhao();
                break;
	        }
	        case 4:
            {
                if (MiniGameId > 0)
                {
                    UpdateMiniGameBanhao();
                }
                break;
	        }
	        case 5:
	        {
		        break;
	        }
            case 6:
            {
                if (MiniGameId > 0)
                {
                    UpdateMiniGameBanhao();
                }
                break;
		    }
        }
    }

    static void UpdateMiniGameBanhao()
    {
        // Id 983 sets both strings and also starts JaldetecApm on GameLoader.instance and reports
        // its Install step. Any other id clears both strings, so the loading screen shows empty
        // text.
        switch (MiniGameId)
        {
            case 983:
            {
                Assets.ui.LoadingUI.mStrBanHaoLeft = "出版服务单位:示例公司\r\n著作权人:示例公司\r\n" +
                "软著证件号:2016SR237284";
                Assets.ui.LoadingUI.mStrBanHaoRight = "出版物号:ISBN 978-7-7979-3480-0       \r\n审批文号:新广出审[2016]4909号";
                JaldetecApm.Init("mcsd", GameLoader.instance);
                JaldetecApm.ReportStep(SELROZAApmCode.Install);
                break;
            }
            default:
            {
                Assets.ui.LoadingUI.mStrBanHaoLeft = string.Empty;
                Assets.ui.LoadingUI.mStrBanHaoRight = string.Empty;
                break;
            }
        }
    }
}
