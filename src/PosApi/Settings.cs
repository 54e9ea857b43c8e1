/*
 * Binds the optional openDrawerOnTransactions attribute of a configuration section, defaulting to
 * false; PosApiManager reads it from calvivelPosApiSettings to fill the drawer flag for
 * transaction calls.
 */
namespace Calvivel.Store.PosApi
{
    using System.Configuration;

    public class Settings : ConfigurationSection
    {
        #region Public Properties

        [ConfigurationProperty("openDrawerOnTransactions", DefaultValue = "false", IsRequired = false)]
        public bool OpenDrawerOnTransactions
        {
            get
            {
                return (bool)this["openDrawerOnTransactions"];
            }
            set
            {
                this["openDrawerOnTransactions"] = value;
            }
        }

        #endregion
    }
}
