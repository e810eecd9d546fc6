/*
 * Creates Notification objects whose CreatedAt starts as today's local date at midnight.
 */
using System;
using Clinical6SDK.Helpers;

namespace DataTemplates
{
    public class NotificationTemplate : Notification
    {
        public NotificationTemplate()
        {
            CreatedAt = DateTime.Today;
        }
    }
}
