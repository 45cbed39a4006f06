// Stand-in for Mono.Android's Android.Net.Uri (Android platform): a URI string with its scheme and path.
namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string m_Text;

        private Uri(string text)
        {
            m_Text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public string Scheme
        {
            get
            {
                int colon = m_Text.IndexOf(':');
                return colon > 0 ? m_Text.Substring(0, colon) : null;
            }
        }

        // The part after the scheme and authority, unescaped: "file:///data/a%20b.tcf" gives "/data/a b.tcf".
        public string Path
        {
            get
            {
                var rest = Scheme != null ? m_Text.Substring(Scheme.Length + 1) : m_Text;
                if (rest.StartsWith("//"))
                {
                    int slash = rest.IndexOf('/', 2);
                    rest = slash >= 0 ? rest.Substring(slash) : "";
                }

                return System.Uri.UnescapeDataString(rest);
            }
        }

        public override string ToString()
        {
            return m_Text;
        }
    }
}
