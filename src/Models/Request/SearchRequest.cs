/*
 * Carries paging and search-key input, where Skip and GetLimit turn nullable or out-of-range Page
 * and PageSize values into usable offsets.
 */
using System;

namespace net.xBei.Models.Request
{
    public class SearchRequest
    {
        public string Key { get; set; } = null;
        public string RequestId { get; set; } = null;
        public int? Page { get; set; } = 1;
        public int? PageSize { get; set; } = 10;

        /// <summary>
        /// Both values are clamped to at least 1: Page 3 with PageSize 20 gives 40, and Page 0 or
        /// null gives 0.
        /// </summary>
        public int Skip() => (Math.Max(1, Page ?? 1) - 1) * Math.Max(1, PageSize ?? 10);
        public int GetLimit() => Math.Max(1, PageSize ?? 10);

        /// <summary>
        /// Trims surrounding whitespace from the key and request id; null values stay null.
        /// </summary>
        public void FixParameter()
        {
            if (Key != null)
            {
                Key = Key.Trim();
            }

            if (RequestId != null)
            {
                RequestId = RequestId.Trim();
            }
        }
    }

    public class SearchByDateRangeRequest : SearchRequest
    {
        public long? Begin { get; set; }
        public long? End { get; set; }
    }
}
