/*
 * Carries the batch of ads from one completed check to the handlers of the GetRecentAdsCompleted
 * event.
 */
using System;
using System.Collections.Generic;

namespace AdsHelper
{
    public class GetRecentAdsCompletedEventArgs : EventArgs
    {
        public List<AdStructure> Ads { get; private set; }

        public GetRecentAdsCompletedEventArgs(List<AdStructure> ads)
        {
            this.Ads = ads;
        }
    }
}
