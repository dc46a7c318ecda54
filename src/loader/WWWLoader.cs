/*
 * Callers start a download with Load, then poll GetProgress every frame while checking IsDone,
 * IsSuccess or IsTimeOut. GetProgress is the only method that sets the timeout flag, so without
 * polling a stalled request never times out. A timed-out request reports as done but not
 * successful. The payload is then read with GetText or GetBytes. Release disposes the request and
 * unloads any bundle that GetBytes took from it.
 */
using UnityEngine;
using System;

namespace loader
{
    /// <summary>
    /// Wraps one WWW download with a stall timeout; calling Load again disposes the previous
    /// request and unloads its bundle.
    /// </summary>
    public class WWWLoader
    {
        private WWW mWWW;
        private AssetBundle mAssetBundle;
        /// <summary>
        /// Unscaled time of the last observed progress change, reset by the constructor and by
        /// Load.
        /// </summary>
        private float mLastTime;
        private bool mIsTimeOut;
        private float mProgress;
        /// <summary>
        /// True by default, which makes Load append a tick-based query parameter.
        /// </summary>
        private bool mNoCache = true;
        public WWWLoader(bool _noCache=true)
        {
            mNoCache = _noCache;
            mLastTime = Time.unscaledTime;
        }

        public void Load(string _url)
        {
            mLastTime = Time.unscaledTime;
            mIsTimeOut = false;
            mProgress = 0;
            // The dispose is wrapped so that a throw from the old request cannot stop the new one
            // from starting.
            try
            {
                if (mWWW != null)
                {
                    mWWW.Dispose();
                }
            }
            catch (Exception)
            {
                
            }
            if (mAssetBundle != null)
            {
                // Unload(true) also destroys objects loaded from the bundle, not only the bundle
                // itself.
                mAssetBundle.Unload(true);
                mAssetBundle = null;
            }
            if (mNoCache)
            {
                // A unique tick value makes every URL different so caches are skipped, e.g.
                // "a.bin?time=638000000000000000", or "a.bin?v=2&time=..." when the URL already
                // has a query string.
                mWWW = new WWW(_url + (_url.Contains("?") ? "&time=" : "?time=") + DateTime.Now.Ticks);
            }
            else
            {
                mWWW = new WWW(_url);
            }
        }
        public bool IsDone()
        {
            if (mWWW == null)
            {
                return false;
            }
            // A timeout counts as done, so a polling loop exits even though the download never
            // finished.
            if(mIsTimeOut)
            {
                return true;
            }
            return mWWW.isDone ;
        }

        public bool IsTimeOut()
        {
            if (mWWW == null)
            {
                return false;
            }
            return mIsTimeOut ;
        }
        public bool IsSuccess()
        {
            if (mWWW == null)
            {
                return false;
            }
            if(mIsTimeOut)
            {
                return false;
            }
            return mWWW.isDone && string.IsNullOrEmpty(mWWW.error);
        }
        public void Release()
        {
            if (mAssetBundle != null)
            {
                mAssetBundle.Unload(true);
            }
            if (mWWW != null)
            {
                mWWW.Dispose();
            }
            mAssetBundle = null;
            mWWW = null;
        }
        public int GetSize()
        {
            // Returns 0 when no request exists or the reported size is not positive.
            if (mWWW != null && mWWW.size > 0)
            {
                return mWWW.size;
            }
            return 0;
        }
        public string Error()
        {
            if (mWWW == null)
            {
                return string.Empty;
            }
            // Returns null or empty when the request has no error.
            return mWWW.error;
        }
        public string GetText()
        {
            return mWWW.text;
        }
        public byte[] GetBytes()
        {
            // If the download holds an asset bundle whose main asset is a TextAsset, its bytes are
            // returned and the bundle is kept for Load or Release to unload. Otherwise the raw
            // downloaded bytes are returned, including when the bundle's main asset is not text.
            if (mWWW.assetBundle != null)
            {
                mAssetBundle = mWWW.assetBundle;
                TextAsset ta = mAssetBundle.mainAsset as TextAsset;
                if (ta != null)
                {
                    return ta.bytes;
                }
            }
            else
            {
                Debug.LogError("AssetBundle Is Null!");
            }
            return mWWW.bytes;
        }
        public float GetProgress()
        {
            // Progress values are compared exactly. For example, progress at 0.4 when t = 10 and
            // still 0.4 when t = 15.1 gives 5.1 > 5, so the timeout is set. Any change resets the
            // clock. The flag stays set until the next Load.
            if (mProgress == mWWW.progress)
            {
                if (Time.unscaledTime - mLastTime > 5)
                {
                    mIsTimeOut = true;
                }
            }
            else
            {
                mLastTime = Time.unscaledTime;
                mProgress = mWWW.progress;
            }
            return mWWW.progress;
        }
    }
}
