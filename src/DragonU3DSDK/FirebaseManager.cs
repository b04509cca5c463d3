using System;
using System.Collections;
using Firebase;
using Firebase.Analytics;
using DragonU3DSDK.Network.API;
using DragonU3DSDK;
using Firebase.Messaging;
using UnityEngine;

namespace DragonU3DSDK
{
    public class FirebaseManager : MonoBehaviour
    {
        private const string subscribe_age = "subscribe_age";
        private const string subscribe_user_pays = "subscribe_user_pays";
        private const string subscribe_app_version = "subscribe_app_version";
        private const string subscribe_app_name = "subscribe_app_name";
        private string token;
        public string Token
        {
            get { return token; }
        }

        bool isFBinit = false;

        public bool IsFBinit
        {
            get { return isFBinit; }
        }


        private static string SubscribedAgeTopic
        {
            get { return PlayerPrefs.GetString(subscribe_age, string.Empty); }
            set { PlayerPrefs.SetString(subscribe_age, value); }
        }

        private static string SubscribedUserPayingStatusTopic
        {
            get { return PlayerPrefs.GetString(subscribe_user_pays, string.Empty); }
            set { PlayerPrefs.SetString(subscribe_user_pays, value); }
        }

        private static string SubscribedGameVersionTopic
        {
            get { return PlayerPrefs.GetString(subscribe_app_version, string.Empty); }
            set { PlayerPrefs.SetString(subscribe_app_version, value); }
        }

        private static string SubscribedGameNameTopic
        {
            get { return PlayerPrefs.GetString(subscribe_app_name, string.Empty); }
            set { PlayerPrefs.SetString(subscribe_app_name, value); }
        }
        
        public void CheckDepencies()
        {
            DependencyStatus dependencyStatus = DependencyStatus.UnavailableOther;
            Firebase.FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task => {
                dependencyStatus = task.Result;
                if (dependencyStatus == DependencyStatus.Available)
                {
                    base.StartCoroutine("StartServices");
                    isFBinit = true;
                    PhoenixDebug.LogError("Firebase available");
                }
                else
                {
                    PhoenixDebug.LogError("Firebase not available");
                    PhoenixDebug.LogError(String.Format(
                        "Could not resolve all Firebase dependencies: {0}",
                        dependencyStatus));
                    // Firebase Unity SDK is not safe to use here.
                    
                }
            });
        }
        public IEnumerator StartServices()
        {
            while ((GameConfigs.IsInGDPRRegion && !GameConfigs.ConsentAccepted))
            {
                yield return new WaitForSeconds(0.5f);                 
            }

            FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);
            
            
            if (!AccountManager.Instance.IsUnderAge)
            {
                // Configure and request token
                FirebaseMessaging.TokenRegistrationOnInitEnabled = true;
                FirebaseMessaging.TokenReceived += OnTokenReceived;
                FirebaseMessaging.MessageReceived += OnMessageReceived;
            }
        }
        

        void OnTokenReceived(object sender, TokenReceivedEventArgs receivedToken)
        {
            PlayerPrefs.SetString("KEY_FIREBASE_TOKEN", receivedToken.Token);
            Debug.Log("Firebase token received");
            if (PushNotificationManager.IsNotificationEnabled)
            {
                token = receivedToken.Token;
                PhoenixDebug.LogError("FIREBASE","Notification is enabled");
            }
            else
            {
                token = string.Empty;
                PhoenixDebug.LogError("FIREBASE","Notification is disabled");
            }
        }

        void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            PhoenixDebug.LogErrorFormat("FIREBASE", "Message received from {0}: {1}", e.Message.From, e.Message.RawData);
        }

        public void SubscribeGameAlias()
        {
            if (!PushNotificationManager.IsNotificationEnabled)
            {
                return;
            }

            if (!SubscribedGameNameTopic.Equals(GameConfigs.gameAlias))
            {
                if (!string.IsNullOrEmpty(SubscribedGameNameTopic))
                {
                    FirebaseMessaging.Unsubscribe(SubscribedGameNameTopic);
                }
                FirebaseMessaging.Subscribe(GameConfigs.gameAlias);
                SubscribedGameNameTopic = GameConfigs.gameAlias;
            }
            PhoenixDebug.Log("FIREBASE","Subscribed to topic: " + GameConfigs.gameAlias);
        }
        
        public void SubscribeGameVersion()
        {
            if (!PushNotificationManager.IsNotificationEnabled)
            {
                return;
            }
            string platform = string.Empty;
            #if UNITY_IPHONE
            platform = "iOS";
            #else
            platform = "Android";
            #endif
            string version = EnumCollection.SubscribedTopic.App_Version + "_" + platform + "_" + Application.version.ToString().Replace(".", string.Empty);
            if (!SubscribedGameVersionTopic.Equals(version))
            {
                if (!string.IsNullOrEmpty(SubscribedGameVersionTopic))
                {
                    FirebaseMessaging.Unsubscribe(SubscribedGameVersionTopic);
                }
                FirebaseMessaging.Subscribe(version);
                SubscribedGameVersionTopic = version;
            }
            
            PhoenixDebug.Log("FIREBASE","Subscribed to topic: " + version);
        }
        
        public void SubscribeUserPayingStatus()
        {
            if (!PushNotificationManager.IsNotificationEnabled)
            {
                return;
            }
            int gameIndex = GameConfigs.indexGame;
            var userPayingStatus =(AccountManager.Instance.IsNoAdsVersion(GameConfigs.indexGame))?EnumCollection.SubscribedTopic.Payers.ToString():EnumCollection.SubscribedTopic.Non_Payers.ToString();
            if (!SubscribedUserPayingStatusTopic.Equals(userPayingStatus))
            {
                if (!string.IsNullOrEmpty(SubscribedUserPayingStatusTopic))
                {
                    FirebaseMessaging.Unsubscribe(SubscribedUserPayingStatusTopic);
                }
                FirebaseMessaging.Subscribe(userPayingStatus);
                SubscribedUserPayingStatusTopic = userPayingStatus;
            }
            
            PhoenixDebug.Log("FIREBASE","Subscribed to topic: " + userPayingStatus);
        }

        public void SubscribeAge(int age)
        {
            if (!PushNotificationManager.IsNotificationEnabled)
            {
                return;
            }
            var topic = (age <AgeGatePolicy.STANDARD_AGE)?EnumCollection.SubscribedTopic.Under_13.ToString():EnumCollection.SubscribedTopic.Equal_Or_Greater_Than_13.ToString();
            if (!SubscribedAgeTopic.Equals(topic))
            {
                if (!string.IsNullOrEmpty(SubscribedAgeTopic))
                {
                    FirebaseMessaging.Unsubscribe(SubscribedAgeTopic);
                }
                FirebaseMessaging.Subscribe(topic);
                SubscribedAgeTopic = topic;
            }
            PhoenixDebug.Log("FIREBASE","Subscribed to topic: " + topic);
        }


        public void ClearToken()
        {
            PlayerPrefs.SetString("KEY_FIREBASE_TOKEN", token);
            token = string.Empty;
        }

        public void SetToken()
        {
            token = PlayerPrefs.GetString("KEY_FIREBASE_TOKEN", string.Empty);
        }

        public IEnumerator UnsubscribeAll()
        {
            yield return new WaitForSeconds(1f);
            FirebaseMessaging.Unsubscribe(SubscribedAgeTopic);
            FirebaseMessaging.Unsubscribe(SubscribedGameNameTopic);
            FirebaseMessaging.Unsubscribe(SubscribedGameVersionTopic);
            FirebaseMessaging.Unsubscribe(SubscribedUserPayingStatusTopic);
            SubscribedAgeTopic = SubscribedGameNameTopic = SubscribedGameVersionTopic = SubscribedUserPayingStatusTopic = string.Empty;
        }

        public IEnumerator SubscribeTopics()
        {
            yield return new WaitForSeconds(1f);
            SubscribeGameAlias();
            SubscribeGameVersion();
            SubscribeUserPayingStatus();
        }
    }
}
