using System.Configuration;

namespace Solrovia.Server.Configuration
{
    /// <summary>
    /// The config section &lt;wcf&gt;&lt;server address="..." port="..."/&gt;&lt;/wcf&gt; giving where this
    /// component serves WCF; a missing section or element gives port 0.
    /// </summary>
    public class WcfSection : ConfigurationSection
    {
        public static WcfSection Current
        {
            get { return ConfigurationManager.GetSection("wcf") as WcfSection ?? new WcfSection(); }
        }

        [ConfigurationProperty("server")]
        public WcfServerElement Server
        {
            get { return (WcfServerElement)this["server"]; }
        }
    }

    public class WcfServerElement : ConfigurationElement
    {
        [ConfigurationProperty("address", DefaultValue = "localhost")]
        public string Address
        {
            get { return (string)this["address"]; }
        }

        [ConfigurationProperty("port", DefaultValue = 0)]
        public int Port
        {
            get { return (int)this["port"]; }
        }
    }
}
