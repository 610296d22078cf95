/*
 * Static keychain-style API to read, write and delete string values by key, optionally scoped by
 * service name and access group. Every getter here returns null and every set and delete method
 * returns without doing anything. Callers therefore get null for any key, and nothing written is
 * kept.
 */
namespace RENNOVIA.Services.iOS
{
    using UnityEngine;

    public class KeyChain
    {
        public static string GetString(string keyName)
        {
            return null;
        }

        public static string GetStringWithService(string serviceName, string keyName)
        {
            return null;
        }

        public static string GetStringWithServiceAndGroup(string serviceName, string accessGroupName, string keyName)
        {
            return null;
        }

        public static void SetString(string keyName, string value)
        {
        }

        public static void SetStringWithService(string serviceName, string keyName, string value)
        {
        }

        public static void SetStringWithServiceAndGroup(string serviceName, string accessGroupName, string keyName, string value)
        {
        }

        public static void DeleteString(string keyName)
        {
        }

        public static void DeleteStringWithService(string serviceName, string keyName)
        {
        }

        public static void DeleteStringWithServiceAndGroup(string serviceName, string accessGroupName, string keyName)
        {
        }
    }
}
