/*
 * Chooses one of two edit dialogs by Windows version and forwards the card and ShowDialog calls to
 * it. EditInfo2000 is used on Windows 2000 and older, SetupInfo otherwise, and the constructor
 * creates only the chosen one.
 */
using System;
using System.Windows.Forms;


namespace FensaVan
{
    /// <summary>
    /// a bridge class: select right dialog for different system.
    /// </summary>
    public class GeneralEditInfo
    {
        CRemoteNIC _card;
        public CRemoteNIC card 
        {
            get
            {
                return _card;

            }

            // Each assignment is also passed to the active dialog, so it shows the card set most
            // recently.
            set
            {
                _card = value;
                if (m_bSystem2000)
                {
                    if (m_dlg2000 != null)
                        m_dlg2000.card = _card;
                }
                else
                {
                    if (m_dlg != null)
                        m_dlg.card = _card;
                }
            }
        }

        private bool m_bSystem2000;

        private SetupInfo m_dlg;
        private EditInfo2000 m_dlg2000;

        public GeneralEditInfo()
        {
            m_bSystem2000 = !IsNewerThanWindows2000();

            // select right dialog.
            if (m_bSystem2000)
            {
                m_dlg2000 = new EditInfo2000();
            }
            else
            {
                m_dlg = new SetupInfo();
            }
        }

        public DialogResult ShowDialog()
        {
            if (m_bSystem2000)
            {
                if (m_dlg2000 != null)
                    return m_dlg2000.ShowDialog();
            }
            else
            {
                if (m_dlg != null)
                    return m_dlg.ShowDialog();
            }
            
            // Cancel is the fallback when the chosen dialog is null.
            return DialogResult.Cancel;
        }

        /////////////////////////////////////////////////
        private bool IsNewerThanWindows2000()
        {
            // NT versions below 5, version 5.0 itself and the Win9x family count as not newer; 5.1
            // and later, and any other platform, count as newer.
            OperatingSystem os = Environment.OSVersion;
            bool bRet = true;
            switch (os.Platform)
            {
                case PlatformID.Win32NT:
                    if (os.Version.Major < 5)
                        bRet = false;
                    
                    if (os.Version.Major == 5 && os.Version.Minor == 0)
                        bRet = false;

                    break;

                case PlatformID.Win32Windows:
                    bRet = false;
                    break;
            }

            return bRet;
        }
    }
}
