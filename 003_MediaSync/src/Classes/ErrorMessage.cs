/*
 * Holds one error for display: a numeric id, a message text and a caption, each readable and
 * writable through a property. Parts that are not given default to an id of -1 and empty strings,
 * so no field starts out null.
 */
using System;

namespace MediaSync.Classes
{
    public class ErrorMessage
    {
        private int m_nErrorId;
        private String m_sText;
        private String m_sCaption;

        public ErrorMessage()
        {
            m_nErrorId = -1;
            m_sText = "";
            m_sCaption = "";
        }

        /// <summary>
        /// The caption stays empty here; only the three-argument constructor sets it.
        /// </summary>
        public ErrorMessage(String sText, int nErrorId = -1)
        {
            m_nErrorId = nErrorId;
            m_sText = sText;
            m_sCaption = "";
        }

        public ErrorMessage(String sText, String sCaption, int nErrorId = -1)
        {
            m_nErrorId = nErrorId;
            m_sText = sText;
            m_sCaption = sCaption;
        }

        public int ErrorId { get { return m_nErrorId; } set { m_nErrorId = value; } }

        public String Text { get { return m_sText; } set { m_sText = value; } }

        public String Caption { get { return m_sCaption; } set { m_sCaption = value; } }
    }
}
