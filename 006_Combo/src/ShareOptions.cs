/*
 * Abstract base for share options. Each one carries the ShareTarget to send to.
 */
using System;

namespace Combo
{
    public abstract class ShareOptions : Serializable
    {
        public ShareTarget Target { get; set; }
    }
}
