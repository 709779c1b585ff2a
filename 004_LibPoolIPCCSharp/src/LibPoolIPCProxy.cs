using UGARemote;

using System;
using System.Security.Permissions;

using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Collections.Generic;

using WinApiLib;


using System.Threading;

namespace LibPoolIPCCSharp
{
    [SecurityPermissionAttribute(SecurityAction.Demand)]
    public class LibPoolIPCProxy
    {
        /// <summary>
        /// Client channel, created and registered lazily by the first ProbeUGA that runs with a
        /// channel name set; it is registered with ensureSecurity false and is not unregistered
        /// anywhere in this class.
        /// </summary>
        private static IpcChannel _ipcChannel;
        /// <summary>
        /// While null, ProbeUGA and CheckDeviceAvailability return false at once and
        /// GetRemoteObject returns null, so the wrappers fail with a NullReferenceException that
        /// their catch blocks turn into false or 0.
        /// </summary>
        private static string _ipcChannelName = null;

        public static string IpcChannelName
        {
            get
            {
                return _ipcChannelName;
            }

            set
            {
                _ipcChannelName = value;
            }
        }

        public static void SetChannelName(string str)
        {
            _ipcChannelName = str;
        }

        public static bool ProbeUGA(int ind)
        {
            if (_ipcChannelName == null) return false;

            bool bRes = false;

            if (null == _ipcChannel)
            {
                _ipcChannel = new IpcChannel();
                ChannelServices.RegisterChannel(_ipcChannel, false);
            }
            string sAddress =
                "ipc://" + _ipcChannelName + "/" + @"RemoteUGAObj";
            try
            {
                // Activator.GetObject only builds a transparent proxy, so an unreachable server
                // shows up as an exception on the method call, not here.
                UGARemote.IMultiUGARemote requestObj =
            (IMultiUGARemote)Activator.GetObject(typeof(UGARemote.IMultiUGARemote), sAddress);

                bRes = requestObj.ProbeUGA(ind);
            }
            catch (Exception)
            {
                return false;
            }

            return bRes;
        }

        /// <summary>
        /// Same address and error handling as ProbeUGA, but no channel is registered here, so it
        /// relies on one already registered in the process.
        /// </summary>
        public static bool CheckDeviceAvailability(int ind)
        {
            if (_ipcChannelName == null) return false;
            string sAddress = "ipc://" + _ipcChannelName + "/" + @"RemoteUGAObj";
            try
            {
                UGARemote.IMultiUGARemote requestObj =
      (IMultiUGARemote)Activator.GetObject(typeof(UGARemote.IMultiUGARemote), sAddress);

                return requestObj.CheckDeviceAvailability(ind);
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// These wrappers depend on GetRemoteObject, so a null proxy or a failed remote call both
        /// come back as false.
        /// </summary>
        public static bool IsConnectedToRGA(int ind)
        {
            try
            {
                UGARemote.IMultiUGARemote retObj = GetRemoteObject();
                return retObj.IsConnectedToRGA(ind);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool Connect(int ind)
        {
            try
            {
                UGARemote.IMultiUGARemote retObj = GetRemoteObject();
                return retObj.Connect(ind);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool Disconnect(int ind)
        {
            try
            {
                UGARemote.IMultiUGARemote retObj = GetRemoteObject();
                return retObj.Disconnect(ind);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool SendAsciiString(int ind, string AsciiSend)
        {
            try
            {
                UGARemote.IMultiUGARemote retObj = GetRemoteObject();
                return retObj.SendAsciiString(ind, AsciiSend);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// An out parameter must be assigned on every path, so the failure branch sets nCount to 0
        /// before returning false.
        /// </summary>
        public static bool GetInBufferCount(int ind, out int nCount)
        {
            try
            {
                UGARemote.IMultiUGARemote retObj = GetRemoteObject();
                return retObj.GetInBufferCount(ind, out nCount);
            }
            catch (Exception ex)
            {
                DebugHelper.WriteDetails(ex);
                nCount = 0;
                return false;
            }
        }

        /// <summary>
        /// On failure nc is not reset here, and false is returned after logging.
        /// </summary>
        public static bool WaitAndGetInBufferCount(int ind, int nn, ref int nc, int dwMaxWaitTime)
        {
            try
            {
                UGARemote.IMultiUGARemote retObj = GetRemoteObject();
                return retObj.WaitAndGetInBufferCount(ind, nn, ref nc, dwMaxWaitTime);
            }
            catch (Exception ex)
            {
                DebugHelper.WriteDetails(ex);
                return false;
            }
        }

        public static bool GetAsciiString(int ind, ref string AsciiRcv, int dwTimeOut)
        {
            try
            {
                UGARemote.IMultiUGARemote retObj = GetRemoteObject();
                return retObj.GetAsciiString(ind, ref AsciiRcv, dwTimeOut);
            }
            catch (Exception ex)
            {
                DebugHelper.WriteDetails(ex);
                return false;
            }
        }

        /// <summary>
        /// Failure returns 0, which the caller cannot tell apart from a remote result of 0.
        /// </summary>
        public static int FlushInBuffer(int ind)
        {
            try
            {
                UGARemote.IMultiUGARemote retObj = GetRemoteObject();
                return retObj.FlushInBuffer(ind);
            }
            catch (Exception ex)
            {
                DebugHelper.WriteDetails(ex);
                return 0;
            }
        }

        public static bool IsValid(int ind)
        {
            try
            {
                UGARemote.IMultiUGARemote retObj = GetRemoteObject();
                return retObj.IsValid(ind);
            }
            catch (Exception ex)
            {
                DebugHelper.WriteDetails(ex);
                return false;
            }
        }

        public static bool GetDsr(int ind)
        {
            try
            {
                UGARemote.IMultiUGARemote retObj = GetRemoteObject();
                return retObj.GetDsr(ind);
            }
            catch (Exception ex)
            {
                DebugHelper.WriteDetails(ex);
                return false;
            }
        }


        /// <summary>
        /// The remote call always receives 2000 as its timeout argument, whatever the caller needs.
        /// </summary>
        public static bool GetSinglePoint(int ind, ref int Current)
        {
            try
            {
                UGARemote.IMultiUGARemote retObj = GetRemoteObject();
                return retObj.GetSinglePoint(ind, ref Current, 2000);
            }
            catch (Exception ex)
            {
                DebugHelper.WriteDetails(ex);
                return false;
            }
        }

        /// <summary>
        /// N is ignored: the method sleeps 50 ms once and always returns 0.
        /// </summary>
        public static int Managed_KillN50msec(int N)
        {
            Thread.Sleep(50);

            return 0;
        }


        /// <summary>
        /// This wrapper has no catch, so an unset channel name or a remoting failure reaches the
        /// caller as an exception.
        /// </summary>
        public static int SendBunchTestCommands(int ind)
        {
            UGARemote.IMultiUGARemote retObj = GetRemoteObject();
            
            return retObj.SendBunchTestCommands(ind);
        }

        /// <summary>
        /// A new proxy is built for each call and nothing is cached; it returns null when the name
        /// is unset or proxy creation throws.
        /// </summary>
        private static IMultiUGARemote GetRemoteObject()
        {
            if (_ipcChannelName == null) return null;
            IMultiUGARemote retObj = null;
            string sAddress = "ipc://" + _ipcChannelName + "/" + @"RemoteUGAObj";
            try
            {
                retObj = (IMultiUGARemote)Activator.GetObject(typeof(UGARemote.IMultiUGARemote), sAddress);
            }
            catch (Exception ex)
            {
                DebugHelper.WriteDetails(ex);
                retObj = null;
            }

            return retObj;
        }

        // One nesting count per device, each guarded by that device's lock object.
        private static int[] m_nCount = new int[5];
        /// <summary>
        /// Created lazily with five lock objects, matching the five entries of m_nCount, so ind
        /// must be 0 to 4 or indexing throws.
        /// </summary>
        private static List<object> lockObjects;
        /// <summary>
        /// Opens the system mutex named "MUTEXIPCUGA" plus ind + 1, for example "MUTEXIPCUGA1" for
        /// ind 0, which must already exist. With count 0 it waits, then the count becomes 1; a
        /// nested call sees 1, skips the wait and makes it 2. bDeep resets the count to 0 so the
        /// call waits again. If the mutex does not exist, nothing blocks, but the count still
        /// rises.
        /// </summary>
        public static void Lock(int ind, bool bDeep)
        {
            

            bool mutexexists = false;
            Mutex mutex = null;
            if (null == lockObjects)
            {
                lockObjects = new List<object>();
                for (int i = 0; i < 5; i++) lockObjects.Add(new Object());
            }

            try
            {
                mutex = Mutex.OpenExisting(@"MUTEXIPCUGA" + Convert.ToString(ind + 1));
                mutexexists = true;

            }
            catch (WaitHandleCannotBeOpenedException )
            {
                Console.WriteLine("Mutex does not exist.");
                mutexexists = false;
            }

            lock (lockObjects[ind])
            {
                if (bDeep) m_nCount[ind] = 0;
            }

            // The count is read here outside the device lock.
            if (mutexexists && m_nCount[ind] == 0)
            {
                
                // Waits with no timeout. Closing the handle below does not give up ownership,
                // which is why Unlock opens the mutex again by name to release it.
                mutex.WaitOne();
                //-- Отрубается здесь, если другой завис с мьютексом
            }
            if (mutex != null) mutex.Close();
            lock (lockObjects[ind])
            {
                ++m_nCount[ind];
            }
        }

        
        /// <summary>
        /// A count of 0 makes this a no-op. The mutex is released only when the count is 1, the
        /// outermost level: count 2 becomes 1 without a release, then the next call releases and
        /// leaves 0. bDeep forces the count to 1 so that one call releases and drops it to 0.
        /// </summary>
        public static void Unlock(int ind, bool bDeep) // снятие блокировки после операции.
        {

             if (null == lockObjects)
            {
                lockObjects = new List<object>();
                for (int i = 0; i < 5; i++) lockObjects.Add(new Object());
            }
            lock (lockObjects[ind])
            {
                if (0 == m_nCount[ind]) return;
            
                bool mutexexists = false;
                Mutex mutex = null;

                try
                {
                    mutex = Mutex.OpenExisting(@"MUTEXIPCUGA" + Convert.ToString(ind + 1));
                    mutexexists = true;
                }
                catch (WaitHandleCannotBeOpenedException)
                {
                    Console.WriteLine("Mutex does not exist.");
                    mutexexists = false;
                }

                if (bDeep) m_nCount[ind] = 1;

                if (mutexexists && m_nCount[ind] == 1)
                {
                    try
                    {
                        // If the release throws, for example because the calling thread does not
                        // own the mutex, the count is raised first so the decrement below leaves
                        // it unchanged.
                        mutex.ReleaseMutex();
                    }
                    catch (Exception )
                    {
                        ++m_nCount[ind];
                    }
                }
                if (mutex != null) mutex.Close();

                --m_nCount[ind];
            }
        }
        /// <summary>
        /// Exceptions are logged and the preset false is returned.
        /// </summary>
        public static bool WaitLineDisconnection(int ind)
        {
            bool bRes = false;
            try
            {
                UGARemote.IMultiUGARemote retObj = GetRemoteObject();
                bRes =  retObj.WaitLineDisconnection(ind);
            }
            catch (Exception ex)
            {
                DebugHelper.WriteDetails(ex);
                
            }
            return bRes;
           
        }
        /// <summary>
        /// Nothing is returned, so a failed remote call is only visible in the DebugHelper log.
        /// </summary>
        public static void ShakeMonitor(int ind)
        {
            try
            {
                UGARemote.IMultiUGARemote retObj = GetRemoteObject();
                retObj.ShakeMonitor(ind);
                
            }
            catch (Exception ex)
            {
                DebugHelper.WriteDetails(ex);
                
            }
        }

        /// <summary>
        /// Any exception is swallowed without logging and false is returned.
        /// </summary>
        public static bool ReadBytes(int ind, int nChars, ref char[] arr)
        {
            bool bRes = false;
            try
            {
                UGARemote.IMultiUGARemote retObj = GetRemoteObject();
                bRes = retObj.ReadBytes(ind, nChars, ref arr);
                
            }
            catch (Exception)
            {
                
            }
            return bRes;
        }
        /// <summary>
        /// On failure strMess receives DebugHelper's text for the exception, so the caller still
        /// gets a message along with false.
        /// </summary>
        public static bool GetErrorMessage(int ind, ref string strMess)
        {
            try
            {
                UGARemote.IMultiUGARemote retObj = GetRemoteObject();
                return retObj.GetErrorMessage(ind, ref strMess);
            }
            catch (Exception ex)
            {
                DebugHelper.WriteDetails(ex);
                strMess = DebugHelper.GetDetails(ex);
                return false;
            }
        }
    }

    }
