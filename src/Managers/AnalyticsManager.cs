using System;
using System.Collections.Generic;
using Unity.Services.Analytics;
using Unity.Services.Core;
using UnityEngine;

namespace _ValsaDex.Scripts.Managers
{
    /// <summary>
    /// Sends custom analytics events only after Unity Services has initialized and the consent
    /// check has succeeded.
    /// </summary>
    public class AnalyticsManager : MonoBehaviour
    {
        private bool _init;
        /// <summary>
        /// async void: Start isn't awaited, so events fired before initialization finishes are
        /// dropped by the _init guard, not queued.
        /// </summary>
        private async void Start()
        {
            try
            {
                await UnityServices.InitializeAsync();
                await AnalyticsService.Instance.CheckForRequiredConsents();
                _init = true;
            }
            catch (ConsentCheckException exception)
            {
                Debug.LogError("AnalyticsManager: " + exception);
                // Only ConsentCheckException is caught here; any other failure from
                // InitializeAsync escapes the async void method and leaves _init false.
                _init = false;   
            }
        }

        public void UnlockablePurchasedCustomEvent(string unlockableName)
        {
            if(!_init) return;

            try
            {
                var customData = new Dictionary<string, object>
                {
                    { "unlockableName", unlockableName }
                };
                AnalyticsService.Instance.CustomData("UnlockablePurchased", customData);
            }
            catch (Exception e)
            {
                Debug.LogWarning(e);
            }
        }

        public void GlobalLevelUpCustomEvent(int globalLevel)
        {
            if(!_init) return;
            
            try
            {
                
                var customData = new Dictionary<string, object>
                {
                    { "globalLevel", globalLevel }
                };
                AnalyticsService.Instance.CustomData("playerGlobalLevel", customData);
                // Level-ups are flushed right away so they get sent without waiting for the next
                // automatic upload.
                AnalyticsService.Instance.Flush();
            }
            catch (Exception e)
            {
                Debug.LogWarning(e);
            }
        }

        public void ForceFlush()
        {
            if(!_init) return;
            
            try
            {
                AnalyticsService.Instance.Flush();
            }
            catch (Exception e)
            {
                Debug.LogWarning(e);
            }
        }
    }
}
