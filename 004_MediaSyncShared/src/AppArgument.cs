/*
 * Pairs an argument name with a default string. The constructor fills both through plain
 * properties over the two fields, and those properties stay settable afterwards with no check for
 * null.
 */
namespace MediaSync.Shared
{
    public class AppArgument
    {
        public AppArgument(string sName, string sDefaultValue)
        {
            Name = sName;
            DefaultValue = sDefaultValue;
        }

        #region properties

        // m_sKeyName
        private string m_sKeyName = null;
        public string Name
        {
            get { return m_sKeyName; }
            set { m_sKeyName = value; }
        }

        // m_sDefaultValue
        private string m_sDefaultValue = null;
        public string DefaultValue
        {
            get { return m_sDefaultValue; }
            set { m_sDefaultValue = value; }
        }
        #endregion
    }
}
