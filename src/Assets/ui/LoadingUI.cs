/*
 * A static loading screen. Init finds the canvas, moves it and its renderers onto the UI layer,
 * binds it to the UI camera, and caches the bar, text and splash components by their child paths.
 * The two public strings are copied into their text fields only inside Init, so they must be set
 * before Init runs. SetPrecent drives the bar and labels. Update runs each frame: it hides the
 * splash after two seconds and steps a tip index every three seconds. Release clears the view, bar
 * and two text references.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.ui
{
	public class LoadingUI
	{
		private static GameObject mLoadingView;
        public static string mStrBanHaoLeft;
        public static string mStrBanHaoRight;
		private static Image mBar;
		private static Text mTips;
		private static Text mPercent;
        private static Text mLeftBanHao;
        private static Text mRightBanHao;
        /// <summary>
        /// Starts at -1 so that the first index Update computes, which is always 0 or more, counts
        /// as a change.
        /// </summary>
        private static int mTipsIndex = -1;
        // splash 
        private static Image mSplash;
        /// <summary>
        /// Init copies this from the splash image's activeSelf, so an inactive splash is never
        /// timed or hidden.
        /// </summary>
        private static bool mShowSplash = false;
        /// <summary>
        /// Unscaled seconds the splash has been on screen, so pausing time does not stall it.
        /// </summary>
        private static float mPasstime = 0;
        // tips.
		private static List<string> mTipsList = new List<string>()
        {
            "正在运算折纸规律……",
            "在网格中植入草皮……",
        };

		public static void Init()
        {
            int layer = LayerMask.NameToLayer("UI");
            mLoadingView = GameObject.Find("Driver/LoadingCanvas");
            mLoadingView.layer = layer;
            Renderer[] rs = mLoadingView.GetComponentsInChildren<Renderer>(true);
            for(int i=0;i<rs.Length;++i)
            {
                rs[i].gameObject.layer = layer;
            }
            GameObject uiCamera = GameObject.Find("UICamera");
            Canvas canvas = mLoadingView.GetComponentInChildren<Canvas>();
            canvas.worldCamera = uiCamera.GetComponent<Camera>();
            // Order 500 draws this canvas above canvases with a lower sorting order on the same
            // camera.
            canvas.sortingOrder = 500;
            // Each lookup yields null when the child path is absent; the two publication text
            // fields are checked before use below.
            mBar = GetComponentInChild<Image>(mLoadingView, "img_jindutiao");
            mTips = GetComponentInChild<Text>(mLoadingView, "txt_tips");
            mPercent = GetComponentInChild<Text>(mLoadingView, "txt_percent");
            mLeftBanHao=GetComponentInChild<Text>(mLoadingView,"txt_publication_left");
            mRightBanHao=GetComponentInChild<Text>(mLoadingView,"txt_publication_right");
            mSplash = GetComponentInChild<Image>(mLoadingView, "img_splash");
            mShowSplash = mSplash.gameObject.activeSelf;
            if (mLeftBanHao!= null)
            {
                mLeftBanHao.text = mStrBanHaoLeft;
                
            }
            if (mRightBanHao != null)
            {
                mRightBanHao.text = mStrBanHaoRight;
            }
        }

        static void InitBG()
        {
            int hour = DateTime.Now.Hour;
            if (hour > 6 && hour < 20)
            {
            }

        }

        /// <summary>
        /// The path is relative to the given object and may contain slashes. When no child matches,
        /// default(T) is returned, which is null for component types.
        /// </summary>
        static T GetComponentInChild<T>(GameObject _gameObject,string _path)
        {
            Transform trans= _gameObject.transform.Find(_path);
            if (trans == null)
            {
                return default(T);
            }
            return trans.GetComponent<T>();
        }

        /// <summary>
        /// _percent is a 0 to 1 fraction. For example, 0.456 becomes (int)45.6 = 45 in the tips
        /// label and a fillAmount of 0.456. The size text goes into the percent field.
        /// </summary>
        public static void SetPrecent(float _percent,string _sizeStr)
        {
            mTips.text = "更新游戏:" + ((int)(_percent*100)).ToString() + "%";
            mPercent.text = _sizeStr;
            mBar.fillAmount = _percent;
        }

		public static void Update()
		{
            // While the splash is showing, Update returns early for its first 2 seconds, so the
            // tip logic below does not run yet.
            if (mShowSplash && mSplash != null)
            {
                mPasstime += Time.unscaledDeltaTime;
                if (mPasstime < 2)
                {
                    return;
                }
                if (mSplash != null)
                {
                    mSplash.gameObject.SetActive(false);
                    mShowSplash = false;
                }
            }
            if (mLoadingView == null)
				return;
            float time = Time.unscaledTime;
            // The tip changes every 3 unscaled seconds and wraps around the list. With two tips,
            // time 7.5 gives 7.5 / 3 = 2, and 2 % 2 = 0.
            int index = (int)(time / 3);
            index %= mTipsList.Count;
            
            if (mTipsIndex != index)
            {
                mTipsIndex = index;
            }

		}

        public static void Release()
        {
            mLoadingView = null;
            mBar = null;
            mTips = null;
            mPercent = null;
        }
        
	}
}
