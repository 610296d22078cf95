// One entry of the app identifiers list: the app's tag and its store id (bundle id).
using System;

namespace RENNOVIA.Services.DynamicLinks
{
    [Serializable]
    public class AppIdentifierInfo
    {
        public string tag;
        public string appId;
    }
}
