/*
 * Payload for GetDownloadUrl callbacks, holding one string, downloadUrl.
 */
using System;

namespace Combo
{
    [Serializable]
    public class DownloadUrlResult : Serializable
    {
        public string downloadUrl;
    }
}
