/*
 * Reads this component's name from the componentIdentification config section and turns it into a
 * bus address.
 */
using System.Configuration;
using Solrovia.Emcs.MessageBus;

namespace Solrovia.Server.Configuration
{
    /// <summary>
    /// The config section &lt;componentIdentification name="..."/&gt; that names this component.
    /// </summary>
    public class ComponentIdentification : ConfigurationSection
    {
        public static ComponentIdentification Current
        {
            // A missing section yields a new instance rather than null, so Address() can be called
            // without a null check; Name then has the property's default.
            get { return ConfigurationManager.GetSection("componentIdentification") as ComponentIdentification ?? new ComponentIdentification(); }
        }

        [ConfigurationProperty("name")]
        public string Name
        {
            get { return (string)this["name"]; }
        }

        public BaseLogicalAddress Address()
        {
            return new BaseLogicalAddress(this.Name);
        }
    }
}
