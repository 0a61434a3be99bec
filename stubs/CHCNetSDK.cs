// Stand-in for the device maker's network SDK class CHCNetSDK and for the access-control terminal
// behind it; neither can be had here. It keeps one small terminal in memory: logins are checked
// against the public settings below, cards and faces are kept in dictionaries, and each
// remote-config session is answered through its callback on another thread, about 100 ms after
// the call. Only the members that LockDeviceForCSharp calls are here, and every code is this
// file's own value.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace RalribexTest
{
    public static class CHCNetSDK
    {
        /// <summary>
        /// Settings of the terminal: where it answers, the one user it knows, and the
        /// byPasswordLevel it reports at login (1 default password, 2 good, 3 risky password).
        /// </summary>
        public static string DeviceAddress = "127.0.0.1";
        public static int DevicePort = 8000;
        public static string DeviceUser = "admin";
        public static string DevicePassword = "terminal8000";
        public static byte DevicePasswordLevel = 2;
        /// <summary>
        /// The path of the picture file that the terminal's camera sees.
        /// </summary>
        public static string CameraPicture = null;

        public const int SERIALNO_LEN = 48;
        public const int ACS_CARD_NO_LEN = 32;
        public const int MAX_CARD_READER_NUM_512 = 512;

        // Errors returned by NET_DVR_GetLastError
        public const uint NET_DVR_PASSWORD_ERROR = 1;
        public const uint NET_DVR_USER_LOCKED = 2;
        public const uint NET_DVR_NOT_INITIALISED = 3;
        public const uint NET_DVR_CONNECT_ERROR = 4;
        public const uint NET_DVR_NOT_LOGGED_IN = 5;

        // Remote-config commands
        public const uint NET_DVR_GET_CARD_CFG_V50 = 101;
        public const uint NET_DVR_SET_CARD_CFG_V50 = 102;
        public const uint NET_DVR_GET_FACE_PARAM_CFG = 103;
        public const uint NET_DVR_SET_FACE_PARAM_CFG = 104;
        public const uint NET_DVR_CAPTURE_FACE_INFO = 105;

        // Data types of NET_DVR_SendRemoteConfig
        public const int ENUM_ACS_SEND_DATA = 1;
        public const int ENUM_ACS_INTELLIGENT_IDENTITY_DATA = 2;

        // Callback types, and the statuses a status callback carries
        public const uint NET_SDK_CALLBACK_TYPE_STATUS = 0;
        public const uint NET_SDK_CALLBACK_TYPE_DATA = 1;
        public const uint NET_SDK_CALLBACK_STATUS_SUCCESS = 1000;
        public const uint NET_SDK_CALLBACK_STATUS_PROCESSING = 1001;
        public const uint NET_SDK_CALLBACK_STATUS_FAILED = 1002;
        public const uint NET_SDK_CALLBACK_STATUS_EXCEPTION = 1003;

        public delegate void LoginResultCallBack(Int32 lUserID, uint dwResult, ref NET_DVR_DEVICEINFO_V30 lpDeviceInfo, IntPtr pUser);
        public delegate void RemoteConfigCallback(UInt32 dwType, IntPtr lpBuffer, UInt32 dwBufLen, IntPtr pUserData);

        public struct NET_DVR_DEVICEINFO_V30
        {
            public byte[] sSerialNumber;
        }

        public struct NET_DVR_DEVICEINFO_V40
        {
            public NET_DVR_DEVICEINFO_V30 struDeviceV30;
            public byte bySupportLock;
            public byte byRetryLoginTime;
            public byte byPasswordLevel;
            public uint dwSurplusLockTime;
        }

        public struct NET_DVR_USER_LOGIN_INFO
        {
            public string sDeviceAddress;
            public ushort wPort;
            public string sUserName;
            public string sPassword;
            public bool bUseAsynLogin;
            public LoginResultCallBack cbLoginResult;
            public byte byLoginMode;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_TIME_CFG
        {
            public ushort wYear;
            public byte byMonth;
            public byte byDay;
            public byte byHour;
            public byte byMinute;
            public byte bySecond;
            public byte byRes;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_VALID_PERIOD_CFG
        {
            public byte byEnable;
            public NET_DVR_TIME_CFG struBeginTime;
            public NET_DVR_TIME_CFG struEndTime;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_CARD_CFG_COND
        {
            public uint dwSize;
            public uint dwCardNum;
            public byte byCheckCardNo;
            public ushort wLocalControllerID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byRes1;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_CARD_CFG_SEND_DATA
        {
            public uint dwSize;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ACS_CARD_NO_LEN)]
            public byte[] byCardNo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_CARD_CFG_V50
        {
            public uint dwSize;
            public uint dwModifyParamType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ACS_CARD_NO_LEN)]
            public byte[] byCardNo;
            public byte byCardValid;
            public byte byCardType;
            public byte byLeaderCard;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] byRes2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] byDoorRight;
            public NET_DVR_VALID_PERIOD_CFG struValid;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] byCardPassword;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024, ArraySubType = UnmanagedType.U2)]
            public ushort[] wCardRightPlan;
            public uint dwMaxSwipeTime;
            public uint dwSwipeTime;
            public uint dwEmployeeNo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] byLockCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] byRoomCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] byBelongGroup;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 83)]
            public byte[] byRes3;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_FACE_PARAM_COND
        {
            public uint dwSize;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ACS_CARD_NO_LEN)]
            public byte[] byCardNo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_CARD_READER_NUM_512)]
            public byte[] byEnableCardReader;
            public uint dwFaceNum;
            public byte byFaceID;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_FACE_PARAM_CFG
        {
            public uint dwSize;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ACS_CARD_NO_LEN)]
            public byte[] byCardNo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_CARD_READER_NUM_512)]
            public byte[] byEnableCardReader;
            public byte byFaceID;
            public byte byFaceDataType;
            public uint dwFaceLen;
            public IntPtr pFaceBuffer;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_FACE_PARAM_STATUS
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_CARD_READER_NUM_512)]
            public byte[] byCardReaderRecvStatus;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_CAPTURE_FACE_COND
        {
            public uint dwSize;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_CAPTURE_FACE_CFG
        {
            public uint dwFacePicSize;
            public IntPtr pFacePicBuffer;
        }

        /// <summary>
        /// One open remote-config session: what it was started for and where it answers.
        /// </summary>
        private class RemoteConfigSession
        {
            public uint dwCommand;
            public RemoteConfigCallback fCallback;
            public IntPtr pUserData;
        }

        private static readonly object m_Terminal = new object();
        private static bool m_bInit = false;
        private static uint m_dwLastError = 0;
        private static Int32 m_iNextUserID = 0;
        private static Int32 m_iNextHandle = 0;
        private static readonly HashSet<Int32> m_Logins = new HashSet<Int32>();
        private static readonly Dictionary<Int32, RemoteConfigSession> m_Sessions = new Dictionary<Int32, RemoteConfigSession>();
        private static readonly Dictionary<string, NET_DVR_CARD_CFG_V50> m_Cards = new Dictionary<string, NET_DVR_CARD_CFG_V50>();
        private static readonly Dictionary<string, byte[]> m_Faces = new Dictionary<string, byte[]>();

        public static bool NET_DVR_Init()
        {
            m_bInit = true;
            return true;
        }

        /// <summary>
        /// In this stub all three arguments are ignored and no log is written, unlike the SDK call,
        /// which sets up logging to files in strLogDir.
        /// </summary>
        public static bool NET_DVR_SetLogToFile(int nLogLevel, string strLogDir, bool bAutoDel)
        {
            return true;
        }

        public static uint NET_DVR_GetLastError()
        {
            return m_dwLastError;
        }

        /// <summary>
        /// Addresses, ports and credentials are compared with this class's static settings instead
        /// of connecting over the network.
        /// </summary>
        public static Int32 NET_DVR_Login_V40(ref NET_DVR_USER_LOGIN_INFO pLoginInfo, ref NET_DVR_DEVICEINFO_V40 lpDeviceInfo)
        {
            lock (m_Terminal)
            {
                if (!m_bInit)
                {
                    return Fail(NET_DVR_NOT_INITIALISED);
                }
                if (pLoginInfo.sDeviceAddress != DeviceAddress || pLoginInfo.wPort != DevicePort)
                {
                    return Fail(NET_DVR_CONNECT_ERROR);
                }
                if (pLoginInfo.sUserName != DeviceUser || pLoginInfo.sPassword != DevicePassword)
                {
                    return Fail(NET_DVR_PASSWORD_ERROR);
                }
                // Only byPasswordLevel is filled here, while the SDK call also fills the device
                // details, such as the serial number, in struDeviceV30. bUseAsynLogin and
                // cbLoginResult are ignored as well, whereas the SDK reports an asynchronous login
                // through that callback.
                lpDeviceInfo.byPasswordLevel = DevicePasswordLevel;
                m_Logins.Add(m_iNextUserID);
                return m_iNextUserID++;
            }
        }

        public static bool NET_DVR_Logout_V30(Int32 lUserID)
        {
            lock (m_Terminal)
            {
                return m_Logins.Remove(lUserID);
            }
        }

        public static Int32 NET_DVR_StartRemoteConfig(Int32 lUserID, uint dwCommand, IntPtr lpInBuffer, Int32 dwInBufferLen, RemoteConfigCallback cbStateCallback, IntPtr pUserData)
        {
            lock (m_Terminal)
            {
                if (!m_Logins.Contains(lUserID))
                {
                    return Fail(NET_DVR_NOT_LOGGED_IN);
                }
                Int32 lHandle = m_iNextHandle++;
                m_Sessions[lHandle] = new RemoteConfigSession { dwCommand = dwCommand, fCallback = cbStateCallback, pUserData = pUserData };
                if (dwCommand == NET_DVR_GET_FACE_PARAM_CFG)
                {
                    NET_DVR_FACE_PARAM_COND struCond = (NET_DVR_FACE_PARAM_COND)Marshal.PtrToStructure(lpInBuffer, typeof(NET_DVR_FACE_PARAM_COND));
                    byte[] byFace;
                    if (m_Faces.TryGetValue(CardNo(struCond.byCardNo), out byFace))
                    {
                        NET_DVR_FACE_PARAM_CFG struFaceCfg = new NET_DVR_FACE_PARAM_CFG();
                        struFaceCfg.byCardNo = struCond.byCardNo;
                        struFaceCfg.byEnableCardReader = new byte[MAX_CARD_READER_NUM_512];
                        struFaceCfg.byEnableCardReader[0] = 1;
                        struFaceCfg.byFaceID = struCond.byFaceID;
                        struFaceCfg.dwFaceLen = (uint)byFace.Length;
                        struFaceCfg.pFaceBuffer = ToBuffer(byFace);
                        Answer(lHandle, struFaceCfg, struFaceCfg.pFaceBuffer, NET_SDK_CALLBACK_STATUS_SUCCESS);
                    }
                    else
                    {
                        Answer(lHandle, null, IntPtr.Zero, NET_SDK_CALLBACK_STATUS_FAILED);
                    }
                }
                else if (dwCommand == NET_DVR_CAPTURE_FACE_INFO)
                {
                    if (File.Exists(CameraPicture))
                    {
                        byte[] byPicture = File.ReadAllBytes(CameraPicture);
                        NET_DVR_CAPTURE_FACE_CFG struCaptureCfg = new NET_DVR_CAPTURE_FACE_CFG();
                        struCaptureCfg.dwFacePicSize = (uint)byPicture.Length;
                        struCaptureCfg.pFacePicBuffer = ToBuffer(byPicture);
                        Answer(lHandle, struCaptureCfg, struCaptureCfg.pFacePicBuffer, NET_SDK_CALLBACK_STATUS_SUCCESS);
                    }
                    else
                    {
                        Answer(lHandle, null, IntPtr.Zero, NET_SDK_CALLBACK_STATUS_FAILED);
                    }
                }
                return lHandle;
            }
        }

        public static bool NET_DVR_StopRemoteConfig(Int32 lHandle)
        {
            lock (m_Terminal)
            {
                return m_Sessions.Remove(lHandle);
            }
        }

        /// <summary>
        /// Applies what is sent at once and answers later: a card set session stores a card
        /// (byCardValid 1) or removes it and its face (byCardValid 0); a card get session looks a
        /// card up; a face set session keeps the picture as the face of a card the terminal holds.
        /// </summary>
        public static bool NET_DVR_SendRemoteConfig(Int32 lHandle, uint dwDataType, IntPtr pSendBuf, uint dwBufSize)
        {
            lock (m_Terminal)
            {
                RemoteConfigSession session;
                if (!m_Sessions.TryGetValue(lHandle, out session))
                {
                    return false;
                }
                if (session.dwCommand == NET_DVR_SET_CARD_CFG_V50)
                {
                    NET_DVR_CARD_CFG_V50 struCardCfg = (NET_DVR_CARD_CFG_V50)Marshal.PtrToStructure(pSendBuf, typeof(NET_DVR_CARD_CFG_V50));
                    string strCardNo = CardNo(struCardCfg.byCardNo);
                    bool bApplied = strCardNo.Length > 0;
                    if (bApplied && struCardCfg.byCardValid == 0)
                    {
                        bApplied = m_Cards.Remove(strCardNo);
                        m_Faces.Remove(strCardNo);
                    }
                    else if (bApplied)
                    {
                        m_Cards[strCardNo] = struCardCfg;
                    }
                    Answer(lHandle, null, IntPtr.Zero, bApplied ? NET_SDK_CALLBACK_STATUS_PROCESSING : NET_SDK_CALLBACK_STATUS_FAILED);
                }
                else if (session.dwCommand == NET_DVR_GET_CARD_CFG_V50)
                {
                    NET_DVR_CARD_CFG_SEND_DATA struSendData = (NET_DVR_CARD_CFG_SEND_DATA)Marshal.PtrToStructure(pSendBuf, typeof(NET_DVR_CARD_CFG_SEND_DATA));
                    NET_DVR_CARD_CFG_V50 struCardCfg;
                    if (m_Cards.TryGetValue(CardNo(struSendData.byCardNo), out struCardCfg))
                    {
                        Answer(lHandle, struCardCfg, IntPtr.Zero, NET_SDK_CALLBACK_STATUS_SUCCESS);
                    }
                    else
                    {
                        Answer(lHandle, null, IntPtr.Zero, NET_SDK_CALLBACK_STATUS_FAILED);
                    }
                }
                else if (session.dwCommand == NET_DVR_SET_FACE_PARAM_CFG)
                {
                    NET_DVR_FACE_PARAM_CFG struFaceCfg = (NET_DVR_FACE_PARAM_CFG)Marshal.PtrToStructure(pSendBuf, typeof(NET_DVR_FACE_PARAM_CFG));
                    byte[] byFace = new byte[struFaceCfg.dwFaceLen];
                    Marshal.Copy(struFaceCfg.pFaceBuffer, byFace, 0, byFace.Length);
                    string strCardNo = CardNo(struFaceCfg.byCardNo);
                    bool bHeld = m_Cards.ContainsKey(strCardNo);
                    NET_DVR_FACE_PARAM_STATUS struStatus = new NET_DVR_FACE_PARAM_STATUS();
                    struStatus.byCardReaderRecvStatus = new byte[MAX_CARD_READER_NUM_512];
                    // 1: the reader took the face; 2: the terminal holds no such card.
                    struStatus.byCardReaderRecvStatus[0] = (byte)(bHeld ? 1 : 2);
                    if (bHeld)
                    {
                        m_Faces[strCardNo] = byFace;
                    }
                    Answer(lHandle, struStatus, IntPtr.Zero, bHeld ? NET_SDK_CALLBACK_STATUS_SUCCESS : NET_SDK_CALLBACK_STATUS_FAILED);
                }
                else
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Win32's PostMessage, done on Windows Forms: when hWnd is the handle of a control in this
        /// process, that control's WndProc gets the message on the control's own thread and the
        /// result is non-zero; any other handle gets nothing and the result is 0.
        /// </summary>
        public static int PostMessage(IntPtr hWnd, int Msg, int wParam, int lParam)
        {
            Control control = Control.FromHandle(hWnd);
            if (control == null)
            {
                return 0;
            }
            object[] args = { Message.Create(hWnd, Msg, (IntPtr)wParam, (IntPtr)lParam) };
            MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
            // Win32 PostMessage queues the message for any window, even one in another process.
            // This stub reaches only controls of this process and runs their WndProc through
            // Control.BeginInvoke.
            control.BeginInvoke(new MethodInvoker(() => wndProc.Invoke(control, args)));
            return 1;
        }

        private static Int32 Fail(uint dwError)
        {
            m_dwLastError = dwError;
            return -1;
        }

        /// <summary>
        /// A card number as the terminal keys it: the bytes before the first zero.
        /// </summary>
        private static string CardNo(byte[] byCardNo)
        {
            int iLen = Array.IndexOf(byCardNo, (byte)0);
            return Encoding.UTF8.GetString(byCardNo, 0, iLen < 0 ? byCardNo.Length : iLen);
        }

        private static IntPtr ToBuffer(byte[] byData)
        {
            IntPtr ptrData = Marshal.AllocHGlobal(byData.Length);
            Marshal.Copy(byData, 0, ptrData, byData.Length);
            return ptrData;
        }

        /// <summary>
        /// Answers a session on another thread: the data record struData, if any, about 100 ms
        /// later, then the status about 100 ms after that. Nothing reaches a session that was
        /// stopped meanwhile. The record's buffer, and ptrExtra (a buffer that the record points
        /// at), are freed once the callback has returned.
        /// </summary>
        private static void Answer(Int32 lHandle, object struData, IntPtr ptrExtra, uint dwStatus)
        {
            Thread thread = new Thread(() =>
            {
                if (struData != null)
                {
                    Thread.Sleep(100);
                    int dwSize = Marshal.SizeOf(struData);
                    IntPtr ptrData = Marshal.AllocHGlobal(dwSize);
                    Marshal.StructureToPtr(struData, ptrData, false);
                    Deliver(lHandle, NET_SDK_CALLBACK_TYPE_DATA, ptrData, (uint)dwSize);
                    Marshal.FreeHGlobal(ptrData);
                    if (ptrExtra != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptrExtra);
                    }
                }
                Thread.Sleep(100);
                IntPtr ptrStatus = Marshal.AllocHGlobal(4);
                Marshal.WriteInt32(ptrStatus, (int)dwStatus);
                Deliver(lHandle, NET_SDK_CALLBACK_TYPE_STATUS, ptrStatus, 4);
                Marshal.FreeHGlobal(ptrStatus);
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private static void Deliver(Int32 lHandle, uint dwType, IntPtr lpBuffer, uint dwBufLen)
        {
            lock (m_Terminal)
            {
                RemoteConfigSession session;
                if (m_Sessions.TryGetValue(lHandle, out session))
                {
                    session.fCallback(dwType, lpBuffer, dwBufLen, session.pUserData);
                }
            }
        }
    }
}
