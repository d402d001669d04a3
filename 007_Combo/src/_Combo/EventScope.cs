/*
 * Collects data to attach to an error report. It holds context and tag maps, extra strings,
 * attachments, a fingerprint and a list of breadcrumbs. Each breadcrumb carries a Sentry level and
 * defaults to the combo category.
 */
using System;
using System.Collections.Generic;

namespace _Combo
{
    public class EventBreadcrumb
    {
        public String Message { get; set; }
        public String Category { get; set; } = "combo";
        public Sentry.BreadcrumbLevel Level { get; set; }
        public Dictionary<String, String> Extra { get; set; }
    }

    public class EventScope
    {
        public Dictionary<String, Object> ContextMap { get; set; } = new Dictionary<String, Object>();
        public Dictionary<String, Object> TagMap { get; set; } = new Dictionary<String, Object>();
        public List<EventBreadcrumb> Breadcrumbs { get; set; } = new List<EventBreadcrumb>();
        public List<String> Attachments { get; set; } = new List<String>();
        public Dictionary<String, String> Extra { get; set; } = new Dictionary<String, String>();
        public List<String> Fingerprint { get; set; } = new List<String>();

        /// <summary>
        /// The collections are interpolated directly, so each part prints the collection's type
        /// name rather than its entries. Fingerprint is not included.
        /// </summary>
        public String Description => $"EventData{{ context:{ContextMap} , tag:{TagMap} , breadcrumb:{Breadcrumbs} ,extra:{Extra} , attachment:{Attachments} }}";
    }
}
