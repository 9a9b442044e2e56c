/*
 * Event arguments that carry no data beyond the base EventArgs.
 */
using System;

namespace EvvaVik.ZalriNia.Framework.Data {
    public class NotifySqlTemplateChangedEventArgs : EventArgs {

        public NotifySqlTemplateChangedEventArgs () {
        }
    }
}
