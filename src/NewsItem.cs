using System;

namespace WpfApp1
{
    /// <summary>
    /// Um item do feed de notícias; os nomes em minúsculas são as chaves do JSON.
    /// </summary>
    public class NewsItem
    {
        public string title { get; set; }
        public string summary { get; set; }
        public string image { get; set; }
        public string url { get; set; }
        public DateTime published_at { get; set; }
    }
}
