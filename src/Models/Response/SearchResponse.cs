/*
 * Shapes a page of search results for output. The generic form copies paging values, the key and
 * the request id from a SearchRequest, while the non-generic form takes them as arguments.
 */
using net.xBei.Models.Request;

namespace net.xBei.Models.Response
{
    public class SearchResponse<TRequest> where TRequest : SearchRequest
    {
        public int Total { get; set; }
        public int Page { get; set; }
        public int PageSize { get; set; }
        /// <summary>
        /// Rounds up: Total 25 with PageSize 10 gives 3, and Total 0 gives 0. In this form PageSize
        /// comes from GetLimit, so it is at least 1.
        /// </summary>
        public int PageCount => (int)Math.Ceiling((decimal)Total / PageSize);
        public IEnumerable<object> Items { get; set; }
        public string Key { get; set; }
        public string RequestID { get; set; }
        public SearchResponse(TRequest request, int total, IEnumerable<object> items)
        {
            Total = total;
            // Page is copied as sent, with null becoming 1, and is not clamped the way Skip clamps
            // it.
            Page = request.Page.GetValueOrDefault(1); 
            PageSize = request.GetLimit();
            Items = items;
            Key = request.Key;
            // A missing request id is replaced with a new GUID, so every response carries one.
            RequestID = request.RequestId ?? Guid.NewGuid().ToString();
        }
        /// <summary>
        /// Reports zero total with an empty item list while keeping the request's paging values and
        /// key.
        /// </summary>
        public static SearchResponse<TRequest> Empty(TRequest request)
        {
            return new SearchResponse<TRequest>(request, 0, Array.Empty<object>());
        }
    }
    public class SearchResponse
    {
        public int Total { get; set; }
        public int Page { get; set; }
        public int PageSize { get; set; }
        public int PageCount => (int)Math.Ceiling((decimal)Total / PageSize);
        public IEnumerable<object> Items { get; set; }
        public string Key { get; set; }
        public string RequestID { get; set; }
        public SearchResponse(string key, int page, int pageSize, int total, IEnumerable<object> items, string requestId)
        {
            Total = total;
            Page = page;
            PageSize = pageSize;
            Items = items;
            Key = key;
            RequestID = requestId ?? Guid.NewGuid().ToString();
        }
    }
}
