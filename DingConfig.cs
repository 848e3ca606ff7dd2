/*
 * Holds the DingTalk corp id, app id and app secret, each read once from appSettings when the
 * class is first touched. The values live in static fields, so a setter call changes them for
 * every later reader in the app domain. A key that is absent from the configuration leaves its
 * property null.
 */
using System;
using System.Configuration;


public static class DingConfig
{
        /// <summary>
        /// Runs once, before any property is first read or set, so the setters always override the
        /// configured values rather than being overwritten by them.
        /// </summary>
        static DingConfig()
        {
            _ECorpId = ConfigurationManager.AppSettings[ConfigurationKeys.ECorpId];
            _AppId = ConfigurationManager.AppSettings[ConfigurationKeys.AppId];
            _AppSecret = ConfigurationManager.AppSettings[ConfigurationKeys.AppSecret];
        }

        //公司客服钉钉的企业ID
        private static string _ECorpId;

        public static string ECorpId
        {
            get { return _ECorpId; }
            set { _ECorpId = value; }
        }


        private static String _AppSecret;

        //设置Secret(秘钥)
        public static string AppSecret
        {
            get { return _AppSecret; }
            set { _AppSecret = value; }
        }

        private static string _AppId;

        //设置AppId(id)
        public static string AppId
        {
            get { return _AppId; }
            set { _AppId = value; }
        }


        /// <summary>
        /// appSettings key names, kept in one place so the static constructor and the configuration
        /// file stay in step.
        /// </summary>
        private static class ConfigurationKeys
        {
            public const string ECorpId = "d_corpId";
            public const string AppId = "d_appId";
            public const string AppSecret = "d_appSecret";
        }
        }
