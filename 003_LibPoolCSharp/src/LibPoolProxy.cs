/*
 * Keeps a static, process-wide list of serial connectors for numbered ports, turning port number n
 * into the device name "COMn" and forwarding each call to the matching CSerialConnector. Connect
 * and CheckDeviceAvailability create and register a connector the first time a port is used. The
 * other per-port methods only look up an existing connector and return false or 0, or do nothing,
 * when the port has no entry. Disconnect closes one port and drops its entry, and
 * ClearConnectorList does the same for every entry. So a port must first go through Connect or
 * CheckDeviceAvailability before sending, receiving or setting the baud rate has any effect.
 */
namespace LibPoolCSharp
{
    using System.Collections;
    using System.Collections.Generic;

    using InstrumentLib;

    /// <summary>
    /// Pairs a connector with its instrument; entries built in this file set instrument to the same
    /// object as connector.instrument.
    /// </summary>
    public class ConnectorInfo
    {
        public CSerialConnector connector;
        public CInstrument instrument;
    }
    public class LibPoolProxy
    {
        /// <summary>
        /// Shared by all static methods. The creation paths look up the device name before adding,
        /// so they register one connector per port.
        /// </summary>
        static List<ConnectorInfo> m_ConnectorInfoList = new List<ConnectorInfo>();

        /// <summary>
        /// 接続確認（常にtrueを返す）
        /// </summary>
        /// <param name="nPort">ポート番号（COM1：１、COM2：２．．．）</param>
        /// <returns>常にtrue</returns>
        public static bool ProbeUGA(int nPort)
        {
            return true;
        }
        /// <summary>
        /// コネクタリストのクリア
        /// </summary>
        public static void ClearConnectorList()
        {
            if (m_ConnectorInfoList != null)
            {
                // Open ports are closed first; a dropped connector could not be closed later.
                foreach (ConnectorInfo info in m_ConnectorInfoList)
                {
                    info.connector.Disconnect();
                }
                m_ConnectorInfoList.Clear();
            }
        }
        /// <summary>
        /// 機器の存在確認
        /// </summary>
        /// <param name="nPort">ポート番号（COM1：１、COM2：２．．．）</param>
        /// <returns>接続が確認出来たか否か（true：確認出来た、false：接続が切れている）</returns>
        public static bool CheckDeviceAvailability(int nPort)
        {
            // For example, nPort 3 is looked up as "COM3", and on a miss a new connector with that
            // device name is created and registered.
            CSerialConnector connector = GetConnectorFromPort(nPort);
            if (connector == null)
            {
                connector = new CSerialConnector();
                connector.instrument = new CInstrument();
                connector.deviceName = "COM" + nPort;
                ConnectorInfo connectorInfo = new ConnectorInfo();
                connectorInfo.connector = connector;
                connectorInfo.instrument = connector.instrument;
                m_ConnectorInfoList.Add(connectorInfo);
            }
            // The connector stays registered even if this check fails, so later calls for the same
            // port reuse it.
            return connector.CheckDeviceAvailability();
        }

        /// <summary>
        /// ポートのオープン
        /// </summary>
        /// <param name="nPort">ポート番号（COM1：１、COM2：２．．．）</param>
        /// <returns>オープン結果（true：成功、false：失敗）</returns>
        public static bool Connect(int nPort)
        {
            string deviceName = "COM" + nPort;
            // Reuses a connector already created by CheckDeviceAvailability or by an earlier
            // Connect, rather than registering a second one for the same device name.
            CSerialConnector connector = GetConnectorFromPort(nPort);
            if (connector == null)
            {
                connector = new CSerialConnector();
                connector.instrument = new CInstrument();
                connector.deviceName = deviceName;
                ConnectorInfo connectorInfo = new ConnectorInfo();
                connectorInfo.connector = connector;
                connectorInfo.instrument = connector.instrument;
                m_ConnectorInfoList.Add(connectorInfo);
            }
            return connector.Connect();
        }

        /// <summary>
        /// ポートのクローズ
        /// </summary>
        /// <param name="nPort">ポート番号（COM1：１、COM2：２．．．）</param>
        public static bool Disconnect(int nPort)
        {
            CSerialConnector connector = GetConnectorFromPort(nPort);
            if (connector == null)
            {
                return false;
            }
            // The entry is removed whatever the close returns, so a later Connect for this port
            // builds a fresh connector.
            bool bResult = connector.Disconnect();
            RemoveFromList(connector);
            return bResult;
        }
        
        /// <summary>
        /// 文字列送信
        /// </summary>
        /// <param name="nPort">ポート番号（COM1：１、COM2：２．．．）</param>
        /// <param name="AsciiSend">送信する文字列</param>
        /// <returns>送信結果（true：成功、false：失敗）</returns>
        public static bool SendAsciiString(int nPort, string AsciiSend)
        {
            CSerialConnector connector = GetConnectorFromPort(nPort);
            if (connector == null)
            {
                 return false;
            }
            // Appends a carriage return as the terminator, so "ID?" is sent as "ID?\r". A null
            // argument concatenates as empty, which sends "\r" alone.
            AsciiSend = AsciiSend + "\r";

            return connector.SendCommand(AsciiSend);
        }

        /// <summary>
        /// 受信バッファの文字数の取得
        /// </summary>
        /// <param name="nPort">ポート番号（COM1：１、COM2：２．．．）</param>
        /// <param name="nCount">受信バッファの文字数</param>
        /// <returns>取得結果（true：成功、false：失敗）</returns>
        public static bool GetInBufferCount(int nPort, out int nCount)
        {
            CSerialConnector connector = GetConnectorFromPort(nPort);
            if (connector == null)
            {
                 // An out parameter must be assigned on every path, so an unregistered port
                 // reports zero characters along with false.
                 nCount = 0;
                return false;
            }
            return connector.GetInBufferCount(out nCount);
        }

        /// <summary>
        /// 文字列受信
        /// </summary>
        /// <param name="nPort">ポート番号（COM1：１、COM2：２．．．）</param>
        /// <param name="AsciiRcv">受信用引数</param>
        public static bool GetAsciiString(int nPort, ref string AsciiRcv, int dwTimeOut)
        {
            CSerialConnector connector = GetConnectorFromPort(nPort);
            if (connector == null)
            {
                return false;
            }
            // When the port has no connector, AsciiRcv is returned unchanged and the timeout is
            // never used.
            return connector.Receive(ref AsciiRcv, dwTimeOut);
        }

        /// <summary>
        /// 入力バッファの開放
        /// </summary>
        /// <param name="nPort">ポート番号（COM1：１、COM2：２．．．）</param>
        public static int FlushInBuffer(int nPort)
        {
            CSerialConnector connector = GetConnectorFromPort(nPort);
            if (connector == null)
            {
                // An unregistered port yields 0 instead of calling into a connector.
                return 0;
            }
            return connector.FlushInBuffer();
        }

        /// <summary>
        /// 有効性チェック（常にtrueを返す）
        /// </summary>
        public static bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// ＤＳＲラインのステータスをチェック
        /// </summary>
        /// <param name="nPort">ポート番号（COM1：１、COM2：２．．．）</param>
        public static bool GetDsr(int nPort)
        {
            CSerialConnector connector = GetConnectorFromPort(nPort);
            if (connector == null)
            {
                return false;
            }
            return connector.GetDsr();
        }

        /// <summary>
        /// 単一データの読み込み
        /// </summary>
        /// <param name="nPort">ポート番号（COM1：１、COM2：２．．．）</param>
        /// <param name="nPoint">読み込みデータ</param>
        public static bool GetSinglePoint(int nPort, ref int nPoint)
        {
            CSerialConnector connector = GetConnectorFromPort(nPort);
            if (connector == null)
            {
                return false;
            }
            // nPoint keeps its incoming value when the port is not registered.
            return connector.GetSinglePoint(ref nPoint);
        }

        /// <summary>
        /// 何もせず0を返す
        /// </summary>
        /// <param name="nPort">ポート番号（COM1：１、COM2：２．．．）</param>
        /// <param name="n">未使用</param>
        public static int KillN50msec(int nPort, int n)
        {
            // Both arguments are ignored, and no connector is looked up or created.
            return 0;
        }

        /// <summary>
        /// 受信バッファの文字数の取得
        /// </summary>
        /// <param name="nPort">ポート番号（COM1：１、COM2：２．．．）</param>
        /// <param name="nn">待ちたい文字数</param>
        /// <param name="nc">受信バッファの文字数</param>
        /// <param name="dwMaxWaitTime">最大待ち時間を指定[msec]</param>
        /// <returns></returns>
        public static bool WaitAndGetInBufferCount(int nPort, int nn, ref int nc, int dwMaxWaitTime)
        {
            CSerialConnector connector = GetConnectorFromPort(nPort);
            if (connector == null)
            {
                return false;
            }
            // Waits for up to dwMaxWaitTime milliseconds for nn characters. The actual count comes
            // back through nc, which stays untouched for an unregistered port.
            return connector.WaitAndGetInBufferCount(nn, ref nc, dwMaxWaitTime);
        }

        /// <summary>
        /// ＲＳ２３２Ｃのラインが切れるのを待つ
        /// </summary>
        /// <param name="nPort">ポート番号（COM1：１、COM2：２．．．）</param>
        /// <returns></returns>
        public static bool WaitLineDisconnection(int nPort)
        {
            CSerialConnector connector = GetConnectorFromPort(nPort);
            if (connector == null)
            {
                return false;
            }
            // Returns false at once for an unregistered port, without waiting.
            return connector.WaitLineDisconnection();
        }

        /// <summary>
        /// ボーレートを指定する。
        /// </summary>
        /// <param name="nPort">ポート番号（COM1：１、COM2：２．．．）</param>
        /// <param name="nBaudRate">ボーレート</param>
        public static void SetBaudRate(int nPort, int nBaudRate)
        {
            CSerialConnector connector = GetConnectorFromPort(nPort);
            if (connector == null)
            {
                return ;
            }
            // The rate is set only on an already registered connector. Calling this before Connect
            // or CheckDeviceAvailability is silently ignored.
            connector.BaudRate = nBaudRate;
        }

        /// <summary>
        /// Linear search for the first entry whose connector has device name "COM" + nPort. It
        /// skips entries without a connector and returns null when nothing matches.
        /// </summary>
        static CSerialConnector GetConnectorFromPort(int nPort)
        {
            CSerialConnector connector = null;
            string deviceName = "COM" + nPort;
            foreach (ConnectorInfo connectorInfo in m_ConnectorInfoList)
            {
                if (connectorInfo.connector != null &&
                    connectorInfo.connector.deviceName == deviceName)
                {
                    connector = connectorInfo.connector;
                    break;
                }
            }
            return connector;
        }

        static bool RemoveFromList(CSerialConnector c)
        {
            // Matches are gathered first and removed in a second loop, because removing from a
            // List while a foreach enumerates it throws InvalidOperationException. Every entry
            // holding this exact connector reference is removed, and the method returns true even
            // if none matched.
            ArrayList aryList = new ArrayList();
            foreach (ConnectorInfo connectorInfo in m_ConnectorInfoList)
            {
                if (connectorInfo.connector == c)
                {
                    aryList.Add(connectorInfo);
                }
            }
            foreach (ConnectorInfo conn in aryList)
            {
                m_ConnectorInfoList.Remove(conn);
            }
            return true;

        }
    }
}
