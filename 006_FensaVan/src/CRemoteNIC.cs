/*
 * Wraps one SicpParameters record, the fixed-layout data a remote device sends and receives, and
 * presents its fields as strings, byte lists and numbers. Byte-array fields are read and written
 * through fixed pointers into the record held in m_sicpParameters. Multi-byte numeric fields have
 * their bytes reversed by endian_swap on every read and write, so the record keeps the byte order
 * it arrived in while callers see swapped values. The byte-list setters for IP, mask, gateway and
 * DNS refuse to write unless the record's status has the configuration-enabled bit set.
 * CRemoteNICSetup builds instances from received packets and turns getDataStruct() back into
 * packets.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

using System.Net.NetworkInformation;


namespace FensaVan
{
    /// <summary>
    /// Maintains a remote network device
    /// </summary>
    public unsafe class CRemoteNIC
    {
        /// <summary>
        /// User and Pass live only in this object; nothing in this class writes them into the
        /// record, so they are not part of packets built from getDataStruct().
        /// </summary>
        private string _user;
        private string _pass;

        /// <summary>
        /// SicpParameters holds fixed-size buffers, so it is a struct: assigning or returning it
        /// copies the whole record, and each CRemoteNIC owns its own copy.
        /// </summary>
        SicpParameters m_sicpParameters;

        public string User
        {
            get
            {
                return _user;
            }

            set
            {
                _user = value;
            }
        }

        public string Pass
        {
            get
            {
                return _pass;
            }

            set
            {
                _pass = value;
            }
        }

        /// <summary>
        /// Reads byte i of the option buffer through a pointer; i is not checked against the
        /// buffer's size, so callers must keep it in range.
        /// </summary>
        public byte getOptionByte(int i)
        {
            fixed (byte* ptr = m_sicpParameters.option)
            {
                return ptr[i];
            }
        }

        /// <summary>
        /// Writes byte i of the option buffer in place, with no bounds check; BroadcastCard uses
        /// this to change the record before sending it.
        /// </summary>
        public void setOptionByte(byte bt, int i)
        {
            fixed (byte* ptr = m_sicpParameters.option)
            {
                ptr[i] = bt;
            }
        }

        /// <summary>
        /// Swaps the two bytes whatever the host order, e.g. 0x0102 shifts to 0x0001 | 0x010200 =
        /// 0x010201, and the cast back to 16 bits drops the overflow to give 0x0201.
        /// </summary>
        private void endian_swap(ref ushort x)
        {
            uint val = x;
            val = ( val >> 8) | (val << 8);
            x = (ushort)val;
        }

        /// <summary>
        /// Reverses all four bytes, e.g. 0x11223344 becomes 0x44332211; the plain shifts move the
        /// outer bytes and the two masks pick out the inner ones.
        /// </summary>
        private void endian_swap(ref UInt32 x)
        {
            x = (x >> 24) | 
                ((x << 8) & 0x00FF0000) |
                ((x >> 8) & 0x0000FF00) |
                (x << 24);
        }


        /// <summary>
        /// Takes a copy of the other card's record, so later changes to either card leave the other
        /// untouched.
        /// </summary>
        public CRemoteNIC(CRemoteNIC card)
        {
            m_sicpParameters = card.getDataStruct();
        }

        public CRemoteNIC(SicpParameters param)
        {
            m_sicpParameters = param;
        }

        public SicpParameters getDataStruct()
        {
            return m_sicpParameters;
        }

        public string getStringIP()
        {
            string strreturn = "";
            for (int i = 0; i < CRemoteNICSetup.IPV4_LENGTH; i++)
            {
                fixed (byte* ptr = m_sicpParameters.IP)
                {
                    strreturn += ptr[i].ToString();
                }

                if (i < CRemoteNICSetup.IPV4_LENGTH - 1)
                    strreturn += ".";
            }
            return strreturn;
        }

        // no error checking.  use only valid strings! no error checking.
        public void setStringIP(string str)
        {
            // GetAddressBytes gives the address in network order, so the first written octet lands
            // in IP[0]; only the first IPV4_LENGTH bytes are copied.
            byte[] bytes = IPAddress.Parse(str).GetAddressBytes();
            for (int i = 0; i < CRemoteNICSetup.IPV4_LENGTH; i++)
            {
                fixed (byte* ptr = m_sicpParameters.IP)
                {
                    ptr[i] = bytes[i];
                }
            }
        }


        /// <summary>
        /// Formats the six MAC bytes as two-digit uppercase hex joined by dashes, e.g.
        /// "00-1A-2B-3C-4D-5E".
        /// </summary>
        public string getStringMAC()
        {
            string strreturn = "";
            for (int i = 0; i < 6; i++)
            {
                fixed (byte* ptr = m_sicpParameters.MAC)
                {
                    strreturn += ptr[i].ToString("X2");
                }

                if (i < 5)
                    strreturn += "-";
            }
            return strreturn;
        }

        /// <summary>
        /// Same dotted-decimal formatting as getStringIP, applied to the SM field.
        /// </summary>
        public string getStringSubnetMask()
        {
            string strreturn = "";
            for (int i = 0; i < CRemoteNICSetup.IPV4_LENGTH; i++)
            {
                fixed (byte* ptr = m_sicpParameters.SM)
                {
                    strreturn += ptr[i].ToString();
                }
                if (i < CRemoteNICSetup.IPV4_LENGTH - 1)
                    strreturn += ".";
            }
            return strreturn;
        }

        // no error checking.  use only valid strings! no error checking.
        public void setStringSubnetMask(string str)
        {
            byte[] bytes = IPAddress.Parse(str).GetAddressBytes();
            for (int i = 0; i < CRemoteNICSetup.IPV4_LENGTH; i++)
            {
                fixed (byte* ptr = m_sicpParameters.SM)
                {
                    ptr[i] = bytes[i];
                }
            }
        }

        /// <summary>
        /// Same dotted-decimal formatting as getStringIP, applied to the GW field.
        /// </summary>
        public string getStringGateway()
        {
            string strreturn = "";
            for (int i = 0; i < CRemoteNICSetup.IPV4_LENGTH; i++)
            {
                fixed (byte* ptr = m_sicpParameters.GW)
                {
                    strreturn += ptr[i].ToString();
                }
                if (i < CRemoteNICSetup.IPV4_LENGTH - 1)
                    strreturn += ".";
            }
            return strreturn;
        }

        // no error checking.  use only valid strings! no error checking.
        public void setStringGateway(string str)
        {
            byte[] bytes = IPAddress.Parse(str).GetAddressBytes();
            for (int i = 0; i < CRemoteNICSetup.IPV4_LENGTH; i++)
            {
                fixed (byte* ptr = m_sicpParameters.GW)
                {
                    ptr[i] = bytes[i];
                }
            }
        }

        /// <summary>
        /// Same dotted-decimal formatting as getStringIP, applied to the DS field.
        /// </summary>
        public string getStringDNS()
        {
            string strreturn = "";
            for (int i = 0; i < CRemoteNICSetup.IPV4_LENGTH; i++)
            {
                fixed (byte* ptr = m_sicpParameters.DS)
                {
                    strreturn += ptr[i].ToString();
                }
                if (i < CRemoteNICSetup.IPV4_LENGTH - 1)
                    strreturn += ".";
            }
            return strreturn;
        }

        // no error checking.  use only valid strings! no error checking.
        public void setStringDNS(string str)
        {
            byte[] bytes = IPAddress.Parse(str).GetAddressBytes();
            for (int i = 0; i < CRemoteNICSetup.IPV4_LENGTH; i++)
            {
                fixed (byte* ptr = m_sicpParameters.DS)
                {
                    ptr[i] = bytes[i];
                }
            }
        }

        /// <summary>
        /// Clears list, then copies the four tag bytes into it; always returns true. PopulateCard
        /// compares the first three of them, as characters, with "SRS".
        /// </summary>
        public bool getTag(ref List<byte> list)
        {
            list.Clear();
            for (int i = 0; i < 4; i++)
            {
                fixed (byte* ptr = m_sicpParameters.tag)
                {
                    list.Add(ptr[i]);
                }
            }
            return true;
        }

        /// <summary>
        /// The class ID is kept byte-swapped in the record; PopulateCard accepts only replies whose
        /// swapped value is 1.
        /// </summary>
        public ushort getClassID()
        {
            ushort val = m_sicpParameters.ClassID;
            endian_swap(ref val);
            return val;
        }
        public ushort getDevice()
        {
            ushort val = m_sicpParameters.Device;
            endian_swap(ref val);
            return val;
        }
        /// <summary>
        /// Maps each of the 16 name bytes straight to a char and does not stop at a zero byte, so a
        /// zero-padded name comes back with trailing '\0' characters.
        /// </summary>
        public string getDeviceName()
        {
            string strreturn = "";
            for (int i = 0; i < 16; i++)
            {
                fixed (byte* ptr = m_sicpParameters.Name)
                {
                    strreturn += (char)ptr[i];
                }
            }
            return strreturn;
        }

        /// <summary>
        /// Encodes as ASCII, copies at most 16 bytes and zero-fills the rest, so longer names are
        /// cut at 16 bytes and shorter ones are padded.
        /// </summary>
        public void setDeviceName(string str)
        {
            byte[] bytes = new ASCIIEncoding().GetBytes(str);
            for (int i = 0; i < 16; i++)
            {
                fixed (byte* ptr = m_sicpParameters.Name)
                {
                    if (i < bytes.Length)
                    {
                        ptr[i] = bytes[i];
                    }
                    else
                    {
                        ptr[i] = 0;
                    }
                }
            }
        }

        public ushort getSQN()
        {
            ushort val = m_sicpParameters.SQN;
            endian_swap(ref val);
            return val;
        }

        /// <summary>
        /// Swaps before storing so the record keeps wire order; getSQN swaps back, so setSQN(3)
        /// then getSQN() returns 3.
        /// </summary>
        public void setSQN(ushort SQN)
        {
            endian_swap(ref SQN);
            m_sicpParameters.SQN = SQN;
        }

        /// <summary>
        /// The 32-bit serial uses the four-byte endian_swap overload.
        /// </summary>
        public uint getSN()
        {
            uint ret = m_sicpParameters.SN;
            endian_swap(ref ret);
            return ret;
        }
        public ushort getStatus()
        {
            ushort val = m_sicpParameters.Status;
            endian_swap(ref val);
            return val;
        }

        /// <summary>
        /// Stored swapped like SQN, so getStatus returns the value passed here.
        /// </summary>
        public void setStatus(ushort Status)
        {
            endian_swap(ref Status);
            m_sicpParameters.Status = Status;
        }


        /// <summary>
        /// Clears list and fills it with the six MAC bytes; always returns true.
        /// </summary>
        public bool getMac(ref List<byte> list)
        {
            list.Clear();
            for (int i = 0; i < 6; i++)
            {
                fixed (byte* ptr = m_sicpParameters.MAC)
                {
                    list.Add(ptr[i]);
                }
            }
            return true;
        }

        public bool getIP(ref List<byte> list)
        {
            list.Clear();
            for (int i = 0; i < CRemoteNICSetup.IPV4_LENGTH; i++)
            {
                fixed (byte* ptr = m_sicpParameters.IP)
                {
                    list.Add(ptr[i]);
                }
            }
            return true;
        }

        /// <summary>
        /// Writes nothing and returns false unless the device reports the configuration-enabled bit
        /// and list holds at least IPV4_LENGTH bytes; bytes past the fourth are ignored.
        /// </summary>
        public bool setIP(List<byte> list)
        {
            if ((getStatus() & CRemoteNICSetup.DEVICE_STATUS_CONFIG_ENABLED) == 0)
                return false;

            if (list.Count < CRemoteNICSetup.IPV4_LENGTH)
                return false;

            for (int i = 0; i < CRemoteNICSetup.IPV4_LENGTH; i++)
            {
                fixed (byte* ptr = m_sicpParameters.IP)
                {
                    ptr[i] = list[i];
                }
            }
            return true;
        }

        public bool getSubnetMask(ref List<byte> list)
        {
            list.Clear();
            for (int i = 0; i < CRemoteNICSetup.IPV4_LENGTH; i++)
            {
                fixed (byte* ptr = m_sicpParameters.SM)
                {
                    list.Add(ptr[i]);
                }
            }
            return true;
        }

        /// <summary>
        /// Same rules as setIP: needs the configuration-enabled bit and at least IPV4_LENGTH bytes,
        /// otherwise false with the record unchanged.
        /// </summary>
        public bool setSubnetMask(List<byte> list)
        {
            if ((getStatus() & CRemoteNICSetup.DEVICE_STATUS_CONFIG_ENABLED) == 0)
                return false;

            if (list.Count < CRemoteNICSetup.IPV4_LENGTH)
                return false;

            for (int i = 0; i < CRemoteNICSetup.IPV4_LENGTH; i++)
            {
                fixed (byte* ptr = m_sicpParameters.SM)
                {
                    ptr[i] = list[i];
                }
            }
            return true;
        }

        public bool getGateway(ref List<byte> list)
        {
            list.Clear();
            for (int i = 0; i < CRemoteNICSetup.IPV4_LENGTH; i++)
            {
                fixed (byte* ptr = m_sicpParameters.GW)
                {
                    list.Add(ptr[i]);
                }
            }
            return true;
        }

        /// <summary>
        /// Same rules as setIP, applied to the gateway bytes.
        /// </summary>
        public bool setGateway(List<byte> list)
        {
            if ((getStatus() & CRemoteNICSetup.DEVICE_STATUS_CONFIG_ENABLED) == 0)
                return false;

            if (list.Count < CRemoteNICSetup.IPV4_LENGTH)
                return false;

            for (int i = 0; i < CRemoteNICSetup.IPV4_LENGTH; i++)
            {
                fixed (byte* ptr = m_sicpParameters.GW)
                {
                    ptr[i] = list[i];
                }
            }
            return true;
        }


        public bool getDNS(ref List<byte> list)
        {
            list.Clear();
            for (int i = 0; i < CRemoteNICSetup.IPV4_LENGTH; i++)
            {
                fixed (byte* ptr = m_sicpParameters.DS)
                {
                    list.Add(ptr[i]);
                }
            }
            return true;
        }
        /// <summary>
        /// Same rules as setIP, applied to the DNS bytes.
        /// </summary>
        public bool setDNS(List<byte> list)
        {
            if ((getStatus() & CRemoteNICSetup.DEVICE_STATUS_CONFIG_ENABLED) == 0)
                return false;

            if (list.Count < CRemoteNICSetup.IPV4_LENGTH)
                return false;

            for (int i = 0; i < CRemoteNICSetup.IPV4_LENGTH; i++)
            {
                fixed (byte* ptr = m_sicpParameters.DS)
                {
                    ptr[i] = list[i];
                }
            }
            return true;
        }

        /// <summary>
        /// Turns each of the six firmware bytes into one char, with no handling of a terminating
        /// zero.
        /// </summary>
        public string getStringFirmwareVersion()
        {
            string strreturn = "";
            for (int i = 0; i < 6; i++)
            {
                fixed (byte* ptr = m_sicpParameters.FirmwareVersion)
                {
                    strreturn += (char)ptr[i];
                }
            }
            return strreturn;
        }

        /// <summary>
        /// Parses the firmware text with Convert.ToSingle, which follows the current culture's
        /// number format; any failure, such as text that is not a number, returns 0.0f instead of
        /// throwing.
        /// </summary>
        public float getFirmwareVersion()
        {
            string strver = getStringFirmwareVersion();
            try
            {
                return Convert.ToSingle(strver);
            }
            catch (Exception)
            {
                return 0.0f;
            }
        }

    }

}
