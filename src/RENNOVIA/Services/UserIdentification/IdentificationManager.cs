/*
 * Provides a user id, cached in a static field once resolved. Resolution goes through the Android
 * routine. An id already stored in MgLocalPrefs wins. Otherwise the routine asks for the
 * advertising identifier asynchronously and returns null, and OnAndroidAID later stores the result
 * and caches it. If the request cannot start, it falls back to the device identifier or a new
 * GUID, which is stored in prefs and returned.
 */
using System;
using UnityEngine;

namespace RENNOVIA.Services.UserIdentification {
    public static class IdentificationManager
    {
        const string USER_ID_KEY =  "MAGEUSERID";
        const string SERVICE_NAME = "MAGEUSERSERVICE";

        /// <summary>
        /// Empty until resolved. UserID tries resolution again on every read while this stays empty
        /// or null.
        /// </summary>
        static string _UserID = string.Empty;

        static Application.AdvertisingIdentifierCallback aan;
        
        /// <summary>
        /// Starts resolution early and discards the result. It may begin the asynchronous request
        /// that later fills _UserID.
        /// </summary>
        public static void Run()
        {

            GetUserId();
        }

        public static string UserID
        {
            get 
            {
                // While the advertising-id request is pending, GetUserId returns null, so UserID
                // returns null. Each read in that window calls GetUserId again.
                if(string.IsNullOrEmpty(_UserID))
                {
                    _UserID = GetUserId();
                }
              return _UserID; 
            }
        }

        private static string GetUserId()
        {
            return GetUserID_Android();
        }

        private static string GetUserID_IOS()
        {
            string res = iOS.KeyChain.GetStringWithService(SERVICE_NAME, USER_ID_KEY);
            if (string.IsNullOrEmpty(res))
            {
                res = SystemInfo.deviceUniqueIdentifier;
                if (string.IsNullOrEmpty(res))
                {
                    res = System.Guid.NewGuid().ToString();
                }

                // save user id to the key chain
                iOS.KeyChain.SetStringWithService(SERVICE_NAME, USER_ID_KEY, res);
            }

            Debug.Log("IdentificationManager: User ID: " + res);
            return res;
        }

        private static string GetUserID_Android() 
        {
            string res = string.Empty;
            if(MgLocalPrefs.instance.GetValue<string>(USER_ID_KEY,ref res) && !string.IsNullOrEmpty(res))
            {
 
                Debug.Log("IdentificationManager: User ID: " + res);
                return res;
            }

            // Created once and reused, so every request passes the same delegate instance.
            if(aan == null)
            {
                aan = OnAndroidAID;
            }

            // True means the request started. The id is then stored by OnAndroidAID, and this call
            // returns null.
            if(Application.RequestAdvertisingIdentifierAsync(aan))
            {
                // dependent on OnAndroidAID callback
                return null;
            }

            // Fallback chain: the device identifier, else a new GUID. It is saved to prefs but not
            // written to _UserID here; UserID stores the returned value itself.
            res = SystemInfo.deviceUniqueIdentifier;
            if (string.IsNullOrEmpty(res))
            {
                res = System.Guid.NewGuid().ToString();
            }
                
            MgLocalPrefs.instance.SetValue<string>(USER_ID_KEY,res);
            MgLocalPrefs.instance.Save(true);

            return res;
        }

        /// <summary>
        /// Prefers the advertising id and falls back to the device identifier or a new GUID when it
        /// is empty. trackingEnabled and error are not examined. Both paths save to prefs and set
        /// _UserID directly, because no caller receives a return value.
        /// </summary>
        private static void OnAndroidAID(string advertisingId, bool trackingEnabled, string error)
        {
            string res = string.Empty;
            if(!string.IsNullOrEmpty(advertisingId)) {
                MgLocalPrefs.instance.SetValue<string>(USER_ID_KEY,advertisingId);
                MgLocalPrefs.instance.Save(true);
                _UserID = advertisingId;
                Debug.Log("IdentificationManager: User ID: " + advertisingId); 
                return;
            }

            res = SystemInfo.deviceUniqueIdentifier;
            if (string.IsNullOrEmpty(res))
            {
                res = System.Guid.NewGuid().ToString();
            }
                
            MgLocalPrefs.instance.SetValue<string>(USER_ID_KEY,res);
            MgLocalPrefs.instance.Save(true);
            _UserID = res;
            Debug.Log("IdentificationManager: User ID: " + res); 
        }

        private static string GetUserID_OTHER()
        {
            string res = SystemInfo.deviceUniqueIdentifier;
            Debug.Log("IdentificationManager: User ID: " + res);
            return res;
        }

    }
}
