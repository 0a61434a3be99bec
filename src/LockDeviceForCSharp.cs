/*
 * Wraps a native access-control device SDK (CHCNetSDK) so a caller can start the SDK, log in to
 * one device, and then read, write or invalidate card records and read, capture or upload face
 * pictures. Each operation stops any session it left open, opens a remote-config session with
 * NET_DVR_StartRemoteConfig and keeps its handle in a field for that operation. It then copies
 * condition and record structs into unmanaged memory, sends them with NET_DVR_SendRemoteConfig and
 * frees that memory. The device answers on SDK callbacks that set shared boolean flags, and
 * GetFacePic and GetCardInfoFromDevice poll those flags. Call Init before Login, and Login before
 * any other call, because every session uses the user ID that Login stores.
 */
using System;
using System.Text;
using RalribexTest;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
 

namespace LockDeviceForCSharp
{
    /// <summary>
    /// Implements Ralribex
    /// </summary>
    public class LockDeviceForCSharp
    {
        /// <summary>
        /// True only after NET_DVR_Init succeeds in Init. Nothing else in this class reads it.
        /// </summary>
        private bool m_bInitSDK = false;
        /// <summary>
        /// Session ID returned by NET_DVR_Login_V40. Every StartRemoteConfig call and LoginOut pass
        /// it. It stays -1 until Login runs, and it keeps the device's ID even when Login returns
        /// false over a weak password.
        /// </summary>
        private Int32 lUserID = -1;
        
        /// <summary>
        /// Written only by AsynLoginMsgCallback, and only when that callback reports a result of 1.
        /// Separate from the device info that Login reads synchronously.
        /// </summary>
        private CHCNetSDK.NET_DVR_DEVICEINFO_V30 m_struDeviceInfo;
        /// <summary>
        /// User ID reported through AsynLoginMsgCallback. The remote-config calls use lUserID, not
        /// this field.
        /// </summary>
        private Int32 m_iUserID = -1;
        /// <summary>
        /// Last dwResult passed to AsynLoginMsgCallback. It is 0 until that callback runs.
        /// </summary>
        private uint m_AysnLoginResult = 0;
        /// <summary>
        /// Handle of the card-set session. SendCardInfoToDevice, RemoveByCardID and SendAll share
        /// it, and SendCardData reads it. -1 means no session is open.
        /// </summary>
        private Int32 m_lSetCardCfgHandle = -1;
        /// <summary>
        /// Handle of the card-get session used by GetCardInfoFromDevice. -1 means none is open.
        /// </summary>
        private Int32 m_lGetCardCfgHandle = -1;
        /// <summary>
        /// Handle of the face-capture session opened by CaptureFacePic.
        /// </summary>
        private Int32 m_lGetFacePicHandle = -1;
        /// <summary>
        /// Handle of the face-upload session opened by PutfacePic.
        /// </summary>
        private Int32 m_lSetFaceCfgHandle = -1;
        /// <summary>
        /// Handle of the face-read session opened by GetFacePic.
        /// </summary>
        private Int32 m_lGetFaceCfgHandle = -1;
        /// <summary>
        /// The callback delegates are kept in fields rather than locals. This keeps each delegate
        /// reachable by the garbage collector while native code still holds its function pointer,
        /// which the SDK invokes after StartRemoteConfig returns.
        /// </summary>
        CHCNetSDK.RemoteConfigCallback g_fSetGatewayCardCallback = null;
        CHCNetSDK.RemoteConfigCallback g_fGetGatewayCardCallback = null;
        CHCNetSDK.RemoteConfigCallback g_fGetFacePicCallback = null;
        CHCNetSDK.RemoteConfigCallback g_fSetFaceParamCallback = null;
        CHCNetSDK.RemoteConfigCallback g_fGetFaceParamCallback = null;
        /// <summary>
        /// Holds the last card record that ProcessGetGatewayCardCallback copied out of the SDK
        /// buffer. Each data callback overwrites it.
        /// </summary>
        private CHCNetSDK.NET_DVR_CARD_CFG_V50 m_struCardInfo = new CHCNetSDK.NET_DVR_CARD_CFG_V50();

        /// <summary>
        /// Valid value when using message processing
        /// </summary>
        public IntPtr Handle = new IntPtr();


        /// <summary>
        /// 是否完成读取卡片
        /// </summary>
        private bool IsReadCard = false;
        /// <summary>
        /// 是否读取卡片成功
        /// </summary>
        private bool IsCardOK = false;
        /// <summary>
        /// 是否完成读取FACE
        /// </summary>
        public bool IsRead;
        /// <summary>
        /// 是否读取FACE成功
        /// </summary>
        public bool IsFaceOK;
        /// <summary>
        /// 是否写入FACE失败
        /// </summary>
        public bool IsFilad;


        /// <summary>
        /// 初始化SDK
        /// </summary>
        /// <returns>返回初始化是否成功的结果,TRUE表示成功,FALSE表示失败</returns>
        public Boolean Init()
        {
            //初始化
            m_bInitSDK = CHCNetSDK.NET_DVR_Init();
            // When NET_DVR_Init fails, no log file is configured and the caller gets false. The
            // later SDK calls in this class assume initialisation succeeded.
            if (m_bInitSDK == false)
            {
                Console.WriteLine("NET_DVR_Init error!");
                return false;
            }
            else
            {
                //保存SDK日志 To save the SDK log
                CHCNetSDK.NET_DVR_SetLogToFile(3, "C:\\SdkLog\\", true);
            }
            // Reached only on the success branch, since the failure branch returns early.
            return true;
        }


        /// <summary>
        /// 登录设备
        /// </summary>
        /// <param name="Ip">设备IP</param>
        /// <param name="Port">设备端口号</param>
        /// <param name="User">设备用户名</param>
        /// <param name="Pwd">设备密码</param>
        /// <returns>返回登录设备是否成功的结果,TRUE表示成功,FALSE表示失败</returns>
        public Boolean Login(String Ip,int  Port,String User,String Pwd)
        {
            //Login the device
            CHCNetSDK.NET_DVR_USER_LOGIN_INFO struLoginInfo = new CHCNetSDK.NET_DVR_USER_LOGIN_INFO();
            // The V40 device info receives the serial number and the lock and password-strength
            // fields that the checks below read after the login call.
            CHCNetSDK.NET_DVR_DEVICEINFO_V40 DeviceInfo_V40 = new CHCNetSDK.NET_DVR_DEVICEINFO_V40();
            // Pre-sizes the serial-number array to SERIALNO_LEN so the struct marshals with a
            // buffer of the length the SDK expects.
            DeviceInfo_V40.struDeviceV30.sSerialNumber = new byte[CHCNetSDK.SERIALNO_LEN];

            
            // Synchronous login: NET_DVR_Login_V40 blocks and returns the user ID directly. The
            // callback assigned next is still stored in the struct.
            struLoginInfo.bUseAsynLogin = false; //是否异步登录：0- 否，1- 是 
            // The delegate lives only inside this local struct and is not kept in a field the way
            // the remote-config callbacks are.
            struLoginInfo.cbLoginResult = new CHCNetSDK.LoginResultCallBack(AsynLoginMsgCallback);
            struLoginInfo.byLoginMode = 2;
            struLoginInfo.sDeviceAddress = Ip;                //设备IP地址
            struLoginInfo.sUserName = User;                    //设备登录用户名
            struLoginInfo.sPassword = Pwd;                     //设备登录密码
            // The int port is narrowed to ushort. In the default unchecked context a value above
            // 65535 wraps, for example 65536 becomes 0.
            struLoginInfo.wPort = (ushort)Port;                                 //设备服务端口号

            // A negative result means the login failed. NET_DVR_GetLastError then says why, and
            // the branches below only log that reason before returning false.
            lUserID = CHCNetSDK.NET_DVR_Login_V40(ref struLoginInfo, ref DeviceInfo_V40);
            if (lUserID < 0)
            {
                uint iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                // A wrong user name or password is reported separately so the caller's log shows
                // how many retries remain.
                if (iLastErr == CHCNetSDK.NET_DVR_PASSWORD_ERROR) //User name or password error. The real password should be read from front-end device.
                {
                    Console.WriteLine("user name or password error!");
                    // The retry count is printed only when the device reports lock support
                    // (bySupportLock equal to 1). Otherwise byRetryLoginTime is not read.
                    if (1 == DeviceInfo_V40.bySupportLock)  //支持锁定功能
                    {
                        string strErr = string.Format("Left {0} try opportunity", DeviceInfo_V40.byRetryLoginTime);
                        Console.WriteLine(strErr);
                    }
                }
                else if (iLastErr == CHCNetSDK.NET_DVR_USER_LOCKED)
                {
                    // For a locked user, the remaining lock time is printed only when the device
                    // supports locking.
                    if (1 == DeviceInfo_V40.bySupportLock)
                    {
                        string strErr = string.Format("user is locked, the remaining lock time is {0}", DeviceInfo_V40.dwSurplusLockTime);
                        Console.WriteLine(strErr);
                    }
                }
                else
                {
                    // Any other error code is reported as a network or busy-device problem without
                    // printing the code.
                    Console.WriteLine("net error or dvr is busy!");
                }
                // Every failed login returns false and leaves lUserID negative.
                return false;
            }
            else
            {
                // At this point the login has succeeded and lUserID holds a valid session, yet
                // password levels 1 and 3 still make the method return false. The session stays
                // open, so LoginOut can still close it.
                if (1 == DeviceInfo_V40.byPasswordLevel)
                {
                    Console.WriteLine("default password, please change the password");
                    return false;
                }
                else if (3 == DeviceInfo_V40.byPasswordLevel)
                {
                    Console.WriteLine("risk password, please change the password");
                    return false;
                }

                // Any other password level, such as 2, counts as a full success.
                return true;
            }
        }



        /// <summary>
        /// 注销设备
        /// </summary>
        /// <returns>返回注销设备是否成功的结果,TRUE表示成功,FALSE表示失败</returns>
        public Boolean LoginOut()
        {
            // Ends the session stored by Login. lUserID is not reset afterwards, so a second call
            // passes the same ID again.
            return CHCNetSDK.NET_DVR_Logout_V30(lUserID);
        }



        /// <summary>
        /// 获取指定卡片信息
        /// </summary>
        /// <param name="cardID">卡片信息</param>
        /// <returns></returns>
        public Boolean GetCardInfoFromDevice(string cardID)
        {
            // A leftover get session is stopped first. The field is reset to -1 only when the stop
            // call reports success; otherwise the old value stays until the new start below
            // overwrites it.
            if (-1 != m_lGetCardCfgHandle)
            {
                if (CHCNetSDK.NET_DVR_StopRemoteConfig(m_lGetCardCfgHandle))
                {
                    m_lGetCardCfgHandle = -1;
                }
            }

            // This send-data struct carries the card number to look up. It is sent after the
            // session opens, not in the start condition.
            CHCNetSDK.NET_DVR_CARD_CFG_SEND_DATA struCondCard = new CHCNetSDK.NET_DVR_CARD_CFG_SEND_DATA();
            struCondCard.dwSize = (uint)Marshal.SizeOf(struCondCard);

            // Encodes with the system default code page. CopyTo throws ArgumentException when the
            // encoded number is longer than ACS_CARD_NO_LEN bytes. Shorter numbers are zero-padded
            // because the target array starts zeroed.
            byte[] sCardNo = System.Text.Encoding.Default.GetBytes(cardID);
            struCondCard.byCardNo = new byte[CHCNetSDK.ACS_CARD_NO_LEN];
            sCardNo.CopyTo(struCondCard.byCardNo, 0);

            // Condition for the get session: one card (dwCardNum 1), with byCheckCardNo set to 1.
            CHCNetSDK.NET_DVR_CARD_CFG_COND struCond = new CHCNetSDK.NET_DVR_CARD_CFG_COND();
            uint dwSize = (uint)Marshal.SizeOf(struCond);
            struCond.dwSize = dwSize;
            struCond.dwCardNum = 1;

            struCond.byCheckCardNo = 1;
            // The condition is copied into unmanaged memory because StartRemoteConfig takes a raw
            // pointer and length.
            IntPtr ptrCardCond = Marshal.AllocHGlobal((Int32)dwSize);
            Marshal.StructureToPtr(struCond, ptrCardCond, false);

            // A fresh delegate is created on each call and stored in the field, replacing the
            // previous one.
            this.g_fGetGatewayCardCallback = new CHCNetSDK.RemoteConfigCallback(ProcessGetGatewayCardCallback);
            // this.Handle is passed as the user-data argument of the session.
            m_lGetCardCfgHandle = CHCNetSDK.NET_DVR_StartRemoteConfig(this.lUserID, CHCNetSDK.NET_DVR_GET_CARD_CFG_V50, ptrCardCond, (Int32)dwSize, this.g_fGetGatewayCardCallback, this.Handle);
            // -1 means the SDK refused to open the session. The condition buffer is freed and
            // false is returned before any card number is sent.
            if (-1 == m_lGetCardCfgHandle)
            {
                Console.WriteLine("NET_DVR_GET_CARD_CFG_V50 operate fail");
                Marshal.FreeHGlobal(ptrCardCond);
                return false;
            }
            else
            {
                Console.WriteLine("NET_DVR_GET_CARD_CFG_V50 operate success");
                // Recomputes the size of the send-data struct. It equals the dwSize already set
                // above.
                int dwSizeCard = Marshal.SizeOf(struCondCard);

                struCondCard.dwSize = (uint)dwSizeCard;
                // A second unmanaged buffer holds the card number sent into the open session.
                IntPtr ptrCardInput = Marshal.AllocHGlobal(dwSizeCard);
                Marshal.StructureToPtr(struCondCard, ptrCardInput, false);
                // Sends the card number as ENUM_ACS_SEND_DATA. The answer arrives asynchronously
                // on ProcessGetGatewayCardCallback, not in this return value.
                if (!CHCNetSDK.NET_DVR_SendRemoteConfig(m_lGetCardCfgHandle, (uint)CHCNetSDK.ENUM_ACS_SEND_DATA, ptrCardInput, (uint)dwSizeCard))
                {
                    Console.WriteLine("NET_DVR_SendRemoteConfig ENUM_ACS_SEND_DATA FAIL");
                    // On a failed send, both unmanaged buffers are freed before returning false.
                    // The session handle stays open until the next call stops it.
                    Marshal.FreeHGlobal(ptrCardInput);
                    Marshal.FreeHGlobal(ptrCardCond);
                    return false;
                }
                Console.WriteLine("NET_DVR_SendRemoteConfig ENUM_ACS_SEND_DATA SUCC");
                // Both buffers are freed once the send returns, before the callback delivers the
                // reply.
                Marshal.FreeHGlobal(ptrCardInput);
                Marshal.FreeHGlobal(ptrCardCond);
                // ProcessGetGatewayCardCallback sets this at the end of every callback, whatever
                // its type, so the loop below ends at the first callback. IsCardOK is cleared here,
                // once per read, so a later callback of the same read does not clear it.
                IsReadCard = false;
                IsCardOK = false;
                // Counts 1 ms sleeps. Thread.Sleep(1) often sleeps longer than 1 ms, so 3000
                // iterations last at least about three seconds of wall time.
                int i = 0;
                // Exits on the first callback (IsReadCard) or after 3000 iterations, whichever
                // comes first.
                while (!IsReadCard && (i < 3000))
                {
                    System.Threading.Thread.Sleep(1);

                    i++;
                }

                // Uses a non-short-circuit & on two bools. Example: a data callback after 40
                // iterations leaves i at 40 and IsCardOK true, so the result is true. With no
                // callback, i reaches 3000 and the result is false whatever IsCardOK holds.
                return (IsCardOK & (i < 3000));
            }
        }

        /// <summary>
        /// IsCardOK is set by card data or a finish status and cleared only by
        /// GetCardInfoFromDevice, so a finish status after the data leaves it true. This callback
        /// also clears IsRead, the flag GetFacePic and PutfacePic use.
        /// </summary>
        private void ProcessGetGatewayCardCallback(UInt32 dwType, IntPtr lpBuffer, UInt32 dwBufLen, IntPtr pUserData)
        {
            // Runs on every card-get callback, so a card read also resets the face-read completion
            // flag.
            this.IsRead = false;

            // Data callbacks carry a full NET_DVR_CARD_CFG_V50 record in lpBuffer.
            if (dwType == CHCNetSDK.NET_SDK_CALLBACK_TYPE_DATA) //获取具体数据
            {
                // PtrToStructure copies the native buffer into a managed struct. The result stays
                // valid after the callback returns.
                CHCNetSDK.NET_DVR_CARD_CFG_V50 struCardInfo = (CHCNetSDK.NET_DVR_CARD_CFG_V50)Marshal.PtrToStructure(lpBuffer, typeof(CHCNetSDK.NET_DVR_CARD_CFG_V50));
                m_struCardInfo = struCardInfo;

                // The card number is printed as all ACS_CARD_NO_LEN bytes, so trailing zero bytes
                // are included.
                Console.WriteLine("Get card info success cardNO:{0}", System.Text.Encoding.Default.GetString(struCardInfo.byCardNo));

                // Finding a record is what marks the read as successful.
                IsCardOK = true;
            }
            else if (dwType == CHCNetSDK.NET_SDK_CALLBACK_TYPE_STATUS) //获取状态 
            {
                // Status callbacks carry a 32-bit status code in the first four bytes of lpBuffer.
                UInt32 dwState = (UInt32)Marshal.ReadInt32(lpBuffer);

                if (dwState == CHCNetSDK.NET_SDK_CALLBACK_STATUS_SUCCESS)
                {
                    Console.WriteLine("NET_DVR_GET_CARD_CFG_V50 Get finish");
                    // A success status also sets IsCardOK, so a finished read counts as OK even if
                    // no data callback arrived first.
                    IsCardOK = true;
                }
                else if (dwState == CHCNetSDK.NET_SDK_CALLBACK_STATUS_FAILED)
                {
                    // A failed status only logs. IsCardOK keeps whatever value it already had.
                    Console.WriteLine("NET_DVR_GET_CARD_CFG_V50 Get FAILED");
                }
            }


            // Set last, after the flags above, so the polling loop in GetCardInfoFromDevice sees
            // IsCardOK already updated when it wakes.
            IsReadCard = true;
        }


        /// <summary>
        /// 往设备下发信息
        /// </summary>
        /// <returns>下发信息是否成功的结果,TRUE表示成功,FALSE表示失败</returns>
        public Boolean SendCardInfoToDevice()
        {
            /*******保存数据*********/

            if (-1 != m_lSetCardCfgHandle)
            {
                // Writes one hard-coded sample card: stop any open set session, open a new one
                // with a one-card condition, build the record, and send it through SendCardData on
                // that handle.
                if (CHCNetSDK.NET_DVR_StopRemoteConfig(m_lSetCardCfgHandle))
                {
                    m_lSetCardCfgHandle = -1;
                }
            }

            // This condition leaves byCheckCardNo at its default of 0, unlike the get path and the
            // second phase of RemoveByCardID.
            CHCNetSDK.NET_DVR_CARD_CFG_COND struCond = new CHCNetSDK.NET_DVR_CARD_CFG_COND();
            struCond.dwSize = (uint)Marshal.SizeOf(struCond);
            struCond.dwCardNum = 1;

            int dwSize = Marshal.SizeOf(struCond);

            IntPtr ptrCond = Marshal.AllocHGlobal(dwSize);
            Marshal.StructureToPtr(struCond, ptrCond, false);

            // The delegate goes into the shared set-card field; ProcessSetGatewayCardCallback only
            // logs.
            g_fSetGatewayCardCallback = new CHCNetSDK.RemoteConfigCallback(ProcessSetGatewayCardCallback);
            m_lSetCardCfgHandle = CHCNetSDK.NET_DVR_StartRemoteConfig(lUserID, CHCNetSDK.NET_DVR_SET_CARD_CFG_V50, ptrCond, dwSize, g_fSetGatewayCardCallback, Handle);
            // On -1 the condition buffer is freed and false is returned, and SendCardData is never
            // reached.
            if (-1 == m_lSetCardCfgHandle)
            {
                Console.WriteLine("NET_DVR_SET_CARD_CFG_V50 operate fail");
                Marshal.FreeHGlobal(ptrCond);

                return false;
            }
            else
            {
                Console.WriteLine("NET_DVR_SET_CARD_CFG_V50 operate success");
                // The condition buffer is freed as soon as the session opens. The session itself
                // stays open in m_lSetCardCfgHandle for SendCardData.
                Marshal.FreeHGlobal(ptrCond);

                // Fixed sample card number and card password. The employee number below uses the
                // same numeric value.
                String strCardNo = "20000";
                String strCardPassword = "123456";

                uint dwEmployeeNo = 20000;


                // Grants door index 0 with schedule template 1 in the matching plan slot.
                byte[] byDoorRight = new byte[1];
                byDoorRight[0] = 1;
                ushort[] wCardRightPlan = new ushort[1024];
                wCardRightPlan[0] = 1;      /***********byDoorRight和wCardRightPlan应该一一对应；举例byDoorRight[1]=1的时候是门1，wCardRightPlan[0]就是门1对应的计划模板****/

                byte[] byteCardNo;
                byte[] byteCardPassword;
                byte[] byteDoorRight;
                ushort[] wCardRightPlanValue;

                byte[] sCardNo = System.Text.Encoding.Default.GetBytes(strCardNo);
                byte[] sCardPassword = System.Text.Encoding.Default.GetBytes(strCardPassword);

                // Fixed-length buffers of 8, 256 and 1024 entries. The CopyTo calls below fill
                // their start, and the rest stays zero.
                byteCardNo = new byte[CHCNetSDK.ACS_CARD_NO_LEN];
                byteCardPassword = new byte[8];
                byteDoorRight = new byte[256];
                wCardRightPlanValue = new ushort[1024];


                // Each CopyTo throws ArgumentException when the source is longer than its buffer,
                // for example a password longer than 8 bytes.
                sCardNo.CopyTo(byteCardNo, 0);
                sCardPassword.CopyTo(byteCardPassword, 0);
                byDoorRight.CopyTo(byteDoorRight, 0);
                wCardRightPlan.CopyTo(wCardRightPlanValue, 0);

                // Validity window with both ends at 00:00:00 and every unused time field zeroed.
                CHCNetSDK.NET_DVR_VALID_PERIOD_CFG struValid = new CHCNetSDK.NET_DVR_VALID_PERIOD_CFG();

                struValid.byEnable = 1;        /*******制定有效期的时候有效值必须为1******/
                struValid.struBeginTime.wYear = 2019;
                struValid.struBeginTime.byMonth = 5;
                struValid.struBeginTime.byDay = 23;
                struValid.struBeginTime.byHour = 0;
                struValid.struBeginTime.byMinute = 0;
                struValid.struBeginTime.bySecond = 0;
                struValid.struBeginTime.byRes = 0;   /*******不用的字节要制定为0******/
                struValid.struEndTime.wYear = 2019;
                struValid.struEndTime.byMonth = 12;
                struValid.struEndTime.byDay = 31;
                struValid.struEndTime.byHour = 0;
                struValid.struEndTime.byMinute = 0;
                struValid.struEndTime.bySecond = 0;
                struValid.struEndTime.byRes = 0;

                CHCNetSDK.NET_DVR_CARD_CFG_V50 struCardCfg = new CHCNetSDK.NET_DVR_CARD_CFG_V50();
                struCardCfg.byCardNo = byteCardNo;   /*******卡号不可以为空，注意卡号对齐******/
                // Bits 0 through 10 are set, which is 2047 (0x7FF), marking those eleven fields of
                // the record as ones to modify.
                struCardCfg.dwModifyParamType = (uint)(1 << 0) | (1 << 1) | (1 << 2) | (1 << 3) | (1 << 4) | (1 << 5) | (1 << 6) | (1 << 7) | (1 << 8) | (1 << 9) | (1 << 10); /*******这里支持部份修改，具体支持那些参数请看用户手册上关于CARD_CFG_V50的expli*******/

                // A valid card of type 1 that is not a leader card, with swipe counts at 0.
                struCardCfg.byCardValid = 1;
                struCardCfg.byCardType = 1;         /********** 1-普通卡，3-黑名单卡，4-巡更卡，6-来宾卡，8-解救卡，9-员工卡，10-胁迫卡，11-超级卡，12-授权卡 支持修改的卡类型为1，3，6，10而已*******/
                struCardCfg.byLeaderCard = 0;
                struCardCfg.byDoorRight = byteDoorRight;
                struCardCfg.dwMaxSwipeTime = 0; /*** 在设备中登记最大刷卡次数*/
                struCardCfg.dwSwipeTime = 0;    /*** 已刷卡次数*/
                struCardCfg.struValid = struValid; /*** byEnable等于1开启有效期***/
                struCardCfg.byCardPassword = byteCardPassword;
                struCardCfg.wCardRightPlan = wCardRightPlanValue;
                struCardCfg.dwEmployeeNo = dwEmployeeNo;  /********** 0 -- 无效，为了保证卡权限上传成功，可以随意的设置一个卡id；非0开始就好*****/
                // The reserved and fixed-size byte arrays are allocated at their marshal lengths
                // and left zeroed.
                struCardCfg.byRes2 = new byte[3];
                struCardCfg.byLockCode = new byte[8];       /*********本字段为设备强制为用户开锁的功能*******/
                struCardCfg.byRoomCode = new byte[8];       /*******用于控制目标按键*******/
                struCardCfg.byRes3 = new byte[83];
                struCardCfg.byBelongGroup = new byte[128]; /******** 用户所属组，支持8个组，置为0xff则为无效 *****/

                // Returns whatever SendCardData returns, which reports only whether the send call
                // was accepted. The device's answer reaches ProcessSetGatewayCardCallback, which
                // only logs it.
                return SendCardData(struCardCfg);

            }
        }
        /// <summary>
        /// Same flow as the parameterless overload, but the card number, password, name, employee
        /// number and validity window come from the caller, and the record also sets a name.
        /// </summary>
        public Boolean SendCardInfoToDevice(string cardID,string cardPwd,string UserName,uint dwEmployeeNo,DateTime StartTime,DateTime EndTime)
        {
            /*******保存数据*********/

            if (-1 != m_lSetCardCfgHandle)
            {
                if (CHCNetSDK.NET_DVR_StopRemoteConfig(m_lSetCardCfgHandle))
                {
                    m_lSetCardCfgHandle = -1;
                }
            }

            CHCNetSDK.NET_DVR_CARD_CFG_COND struCond = new CHCNetSDK.NET_DVR_CARD_CFG_COND();
            struCond.dwSize = (uint)Marshal.SizeOf(struCond);
            struCond.dwCardNum = 1;

            int dwSize = Marshal.SizeOf(struCond);

            IntPtr ptrCond = Marshal.AllocHGlobal(dwSize);
            Marshal.StructureToPtr(struCond, ptrCond, false);

            g_fSetGatewayCardCallback = new CHCNetSDK.RemoteConfigCallback(ProcessSetGatewayCardCallback);
            m_lSetCardCfgHandle = CHCNetSDK.NET_DVR_StartRemoteConfig(lUserID, CHCNetSDK.NET_DVR_SET_CARD_CFG_V50, ptrCond, dwSize, g_fSetGatewayCardCallback, Handle);
            if (-1 == m_lSetCardCfgHandle)
            {
                Console.WriteLine("NET_DVR_SET_CARD_CFG_V50 operate fail");
                Marshal.FreeHGlobal(ptrCond);

                return false;
            }
            else
            {
                Console.WriteLine("NET_DVR_SET_CARD_CFG_V50 operate success");
                Marshal.FreeHGlobal(ptrCond);



                // As in the sample overload, only door index 0 and plan slot 0 are set.
                byte[] byDoorRight = new byte[1];
                byDoorRight[0] = 1;
                ushort[] wCardRightPlan = new ushort[1024];
                wCardRightPlan[0] = 1;      /***********byDoorRight和wCardRightPlan应该一一对应；举例byDoorRight[1]=1的时候是门1，wCardRightPlan[0]就是门1对应的计划模板****/

                byte[] byteCardNo;
                byte[] byteName;
                byte[] byteCardPassword;
                byte[] byteDoorRight;
                ushort[] wCardRightPlanValue;

                // All three strings use the system default code page. A null argument makes
                // GetBytes throw ArgumentNullException before anything is sent, but after the
                // session has been opened.
                byte[] sCardNo = System.Text.Encoding.Default.GetBytes(cardID);
                byte[] sCardPassword = System.Text.Encoding.Default.GetBytes(cardPwd);
                byte[] sName = System.Text.Encoding.Default.GetBytes(UserName);

                // The name buffer is 32 bytes, so a name that encodes to more than 32 bytes makes
                // CopyTo throw.
                byteName = new byte[32];
                byteCardNo = new byte[CHCNetSDK.ACS_CARD_NO_LEN];
                byteCardPassword = new byte[8];
                byteDoorRight = new byte[256];
                wCardRightPlanValue = new ushort[1024];


                sName.CopyTo(byteName, 0);
                sCardNo.CopyTo(byteCardNo, 0);
                sCardPassword.CopyTo(byteCardPassword, 0);
                byDoorRight.CopyTo(byteDoorRight, 0);
                wCardRightPlan.CopyTo(wCardRightPlanValue, 0);

                CHCNetSDK.NET_DVR_VALID_PERIOD_CFG struValid = new CHCNetSDK.NET_DVR_VALID_PERIOD_CFG();

                struValid.byEnable = 1;        /*******制定有效期的时候有效值必须为1******/
                // Year, month, day, hour and minute are copied from the DateTime arguments;
                // seconds are forced to 0. Example: a start of 08:30:45 is stored as 08:30:00.
                struValid.struBeginTime.wYear = (ushort)StartTime.Year;
                struValid.struBeginTime.byMonth = (byte)StartTime.Month;
                struValid.struBeginTime.byDay = (byte)StartTime.Day;
                struValid.struBeginTime.byHour = (byte)StartTime.Hour;
                struValid.struBeginTime.byMinute = (byte)StartTime.Minute;
                struValid.struBeginTime.bySecond = 0;
                struValid.struBeginTime.byRes = 0;   /*******不用的字节要制定为0******/
                struValid.struEndTime.wYear = (ushort)EndTime.Year;
                struValid.struEndTime.byMonth = (byte)EndTime.Month;
                struValid.struEndTime.byDay = (byte)EndTime.Day;
                struValid.struEndTime.byHour = (byte)EndTime.Hour;
                struValid.struEndTime.byMinute = (byte)EndTime.Minute;
                struValid.struEndTime.bySecond = 0;
                struValid.struEndTime.byRes = 0;

                CHCNetSDK.NET_DVR_CARD_CFG_V50 struCardCfg = new CHCNetSDK.NET_DVR_CARD_CFG_V50();
                struCardCfg.byCardNo = byteCardNo;   /*******卡号不可以为空，注意卡号对齐******/
                // Bits 0 to 12 plus bits 15, 17 and 18 are set, which is 434175 (0x69FFF). That
                // covers the name and other fields beyond the sample overload's 2047.
                struCardCfg.dwModifyParamType = (uint)(1 << 0) | (1 << 1) | (1 << 2) | (1 << 3) | (1 << 4) | (1 << 5) | (1 << 6) | (1 << 7) | (1 << 8) | (1 << 9) | (1 << 10) | (1 << 11) | (1 << 12) | (1 << 15) | (1 << 17) | (1 << 18); /*******这里支持部份修改，具体支持那些参数请看用户手册上关于CARD_CFG_V50的expli*******/

                struCardCfg.byCardValid = 1;
                struCardCfg.byCardType = 1;         /********** 1-普通卡，3-黑名单卡，4-巡更卡，6-来宾卡，8-解救卡，9-员工卡，10-胁迫卡，11-超级卡，12-授权卡 支持修改的卡类型为1，3，6，10而已*******/
                struCardCfg.byLeaderCard = 0;
                struCardCfg.byDoorRight = byteDoorRight;
                struCardCfg.dwMaxSwipeTime = 0; /*** 在设备中登记最大刷卡次数*/
                struCardCfg.dwSwipeTime = 0;    /*** 已刷卡次数*/
                struCardCfg.struValid = struValid; /*** byEnable等于1开启有效期***/
                struCardCfg.byCardPassword = byteCardPassword;
                struCardCfg.wCardRightPlan = wCardRightPlanValue;
                struCardCfg.dwEmployeeNo = dwEmployeeNo;  /********** 0 -- 无效，为了保证卡权限上传成功，可以随意的设置一个卡id；非0开始就好*****/
                // The zero-padded name buffer; its bytes are included because bit coverage above
                // extends past the sample overload's mask.
                struCardCfg.byName = byteName;
                struCardCfg.byRes2 = new byte[3];
                struCardCfg.byLockCode = new byte[8];       /*********本字段为设备强制为用户开锁的功能*******/
                struCardCfg.byRoomCode = new byte[8];       /*******用于控制目标按键*******/
                struCardCfg.byRes3 = new byte[83];
                struCardCfg.byBelongGroup = new byte[128]; /******** 用户所属组，支持8个组，置为0xff则为无效 *****/


                
                // Succeeds when the SDK accepts the send; the device's per-card result is only
                // logged by the callback.
                return SendCardData(struCardCfg);

            }
        }

        /// <summary>
        /// 发送卡片信息
        /// </summary>
        /// <param name="struCardCfg"></param>
        /// <param name="dwDiffTime"></param>
        /// <returns></returns>
        private bool SendCardData(CHCNetSDK.NET_DVR_CARD_CFG_V50 struCardCfg, UInt32 dwDiffTime = 0)
        {

            // Sends one card record into the open card-set session and returns whether
            // NET_DVR_SendRemoteConfig accepted it. Without a session (-1) it returns false and
            // sends nothing.
            if (-1 == m_lSetCardCfgHandle)
            {
                return false;
            }
            // dwSize is computed from the marshalled struct and written into the struct itself
            // before the copy to unmanaged memory.
            uint dwSize=(uint)Marshal.SizeOf(struCardCfg);
            Console.WriteLine("dwsize:{0}", dwSize);
            struCardCfg.dwSize = dwSize;
            // The unmanaged copy is freed on both the failure and the success path once the send
            // returns.
            IntPtr ptrCardCfg = Marshal.AllocHGlobal((Int32)dwSize);
            Marshal.StructureToPtr(struCardCfg, ptrCardCfg, false);
            if (!CHCNetSDK.NET_DVR_SendRemoteConfig(m_lSetCardCfgHandle, (uint)CHCNetSDK.ENUM_ACS_SEND_DATA, ptrCardCfg, dwSize))
            {
                Marshal.FreeHGlobal(ptrCardCfg);
                // The log decodes the number with UTF-8 and trims trailing zero bytes. For ASCII
                // digits this prints the same text that Encoding.Default wrote.
                string str = string.Format("Send Failed,CardNO:{0}", System.Text.Encoding.UTF8.GetString(struCardCfg.byCardNo).TrimEnd('\0'));
                Console.WriteLine(str);
                return false;
            }

            Marshal.FreeHGlobal(ptrCardCfg);
            
            Console.WriteLine("Send success,CardNO:{0}", System.Text.Encoding.UTF8.GetString(struCardCfg.byCardNo).TrimEnd('\0'));
            return true;
        }


        /// <summary>
        /// Same steps as SendCardData: requires an open set session, marshals the record with its
        /// size filled in, sends it, frees the buffer and logs the card number.
        /// </summary>
        private bool SendCardData2(CHCNetSDK.NET_DVR_CARD_CFG_V50 struCardCfg, UInt32 dwDiffTime = 0)
        {
           
            if (-1 == m_lSetCardCfgHandle)
            {
                return false;
            }
            uint dwSize =(uint) Marshal.SizeOf(struCardCfg);
            Console.WriteLine("dwsize:{0}", dwSize);

            struCardCfg.dwSize = dwSize;
            IntPtr ptrCardCfg = Marshal.AllocHGlobal((Int32)dwSize);
            Marshal.StructureToPtr(struCardCfg, ptrCardCfg, false);
            if (!CHCNetSDK.NET_DVR_SendRemoteConfig(m_lSetCardCfgHandle, (uint)CHCNetSDK.ENUM_ACS_SEND_DATA, ptrCardCfg, dwSize))
            {
                Marshal.FreeHGlobal(ptrCardCfg);
                string str = string.Format("Send Failed,CardNO:{0}", System.Text.Encoding.UTF8.GetString(struCardCfg.byCardNo).TrimEnd('\0'));
                Console.WriteLine(str);
                return false;
            }

            Marshal.FreeHGlobal(ptrCardCfg);

            Console.WriteLine("Send success,CardNO:{0}", System.Text.Encoding.UTF8.GetString(struCardCfg.byCardNo).TrimEnd('\0'));
            return true;
        }



        /// <summary>
        /// 删除卡片信息
        /// </summary>
        /// <param name="cardID">需要删除卡片的ID</param>
        /// <returns>返回删除信息是否成功的结果,TRUE表示成功,FALSE表示失败</returns>
        public Boolean RemoveByCardID(string cardID,UInt32 dwEmployeeNo)
        {
            /*******保存数据*********/

            if (-1 != m_lSetCardCfgHandle)
            {
                // Two phases. It first opens a set session and builds a record for the card with
                // byCardValid 0 and only bit 0 of dwModifyParamType. It then stops that session,
                // opens a new one whose condition has byCheckCardNo set to 1, and sends the record
                // through SendCardData.
                if (CHCNetSDK.NET_DVR_StopRemoteConfig(m_lSetCardCfgHandle))
                {
                    m_lSetCardCfgHandle = -1;
                }
            }

            CHCNetSDK.NET_DVR_CARD_CFG_COND struCond = new CHCNetSDK.NET_DVR_CARD_CFG_COND();
            struCond.dwSize = (uint)Marshal.SizeOf(struCond);
            struCond.dwCardNum = 1;

            int dwSize = Marshal.SizeOf(struCond);

            IntPtr ptrCond = Marshal.AllocHGlobal(dwSize);
            Marshal.StructureToPtr(struCond, ptrCond, false);

            g_fSetGatewayCardCallback = new CHCNetSDK.RemoteConfigCallback(ProcessSetGatewayCardCallback);
            m_lSetCardCfgHandle = CHCNetSDK.NET_DVR_StartRemoteConfig(lUserID, CHCNetSDK.NET_DVR_SET_CARD_CFG_V50, ptrCond, dwSize, g_fSetGatewayCardCallback, Handle);
            if (-1 == m_lSetCardCfgHandle)
            {
                Console.WriteLine("NET_DVR_SET_CARD_CFG_V50 operate fail");
                Marshal.FreeHGlobal(ptrCond);

                return false;
            }
            else
            {
                Console.WriteLine("NET_DVR_SET_CARD_CFG_V50 operate success");
                Marshal.FreeHGlobal(ptrCond);
                // The one-element door and plan arrays are all zero, so no door right or plan is
                // granted.
                byte[] byDoorRight = new byte[1];
                ushort[] wCardRightPlan = new ushort[1];

                byte[] byteCardNo;
                byte[] byteName;
                byte[] byteCardPassword;
                byte[] byteDoorRight;
                ushort[] wCardRightPlanValue;

                // The card number is the only caller string in the record; CopyTo throws when it
                // encodes longer than ACS_CARD_NO_LEN.
                byte[] sCardNo = System.Text.Encoding.Default.GetBytes(cardID);
                byteName = new byte[32];
                byteCardNo = new byte[CHCNetSDK.ACS_CARD_NO_LEN];
                byteCardPassword = new byte[8];
                byteDoorRight = new byte[256];
                wCardRightPlanValue = new ushort[1024];


                sCardNo.CopyTo(byteCardNo, 0);
                byDoorRight.CopyTo(byteDoorRight, 0);
                wCardRightPlan.CopyTo(wCardRightPlanValue, 0);



                // Validity disabled (byEnable 0), with every time field zeroed.
                CHCNetSDK.NET_DVR_VALID_PERIOD_CFG struValid = new CHCNetSDK.NET_DVR_VALID_PERIOD_CFG();

                struValid.byEnable = 0;        /*******制定有效期的时候有效值必须为1******/
                struValid.struBeginTime.wYear =0;
                struValid.struBeginTime.byMonth =0;
                struValid.struBeginTime.byDay =  0;
                struValid.struBeginTime.byHour = 0;
                struValid.struBeginTime.byMinute = 0;
                struValid.struBeginTime.bySecond = 0;
                struValid.struBeginTime.byRes = 0;   /*******不用的字节要制定为0******/
                struValid.struEndTime.wYear =0;
                struValid.struEndTime.byMonth = 0;
                struValid.struEndTime.byDay = 0;
                struValid.struEndTime.byHour = 0;
                struValid.struEndTime.byMinute = 0;
                struValid.struEndTime.bySecond = 0;
                struValid.struEndTime.byRes = 0;

                CHCNetSDK.NET_DVR_CARD_CFG_V50 struCardCfg = new CHCNetSDK.NET_DVR_CARD_CFG_V50();
                struCardCfg.byCardNo = byteCardNo;   /*******卡号不可以为空，注意卡号对齐******/
                // Only bit 0 is set, so the device is asked to modify just that one field of the
                // record.
                struCardCfg.dwModifyParamType = 1;

                // Card valid flag 0 and card type 0. Sending this record is how the card is
                // invalidated.
                struCardCfg.byCardValid = 0;
                struCardCfg.byCardType = 0;         /********** 1-普通卡，3-黑名单卡，4-巡更卡，6-来宾卡，8-解救卡，9-员工卡，10-胁迫卡，11-超级卡，12-授权卡 支持修改的卡类型为1，3，6，10而已*******/
                struCardCfg.byLeaderCard = 0;
                struCardCfg.byDoorRight = byteDoorRight;
                struCardCfg.dwMaxSwipeTime = 0; /*** 在设备中登记最大刷卡次数*/
                struCardCfg.dwSwipeTime = 0;    /*** 已刷卡次数*/
                struCardCfg.struValid = struValid; /*** byEnable等于1开启有效期***/
                struCardCfg.byCardPassword = byteCardPassword;
                struCardCfg.wCardRightPlan = wCardRightPlanValue;
                // The employee number comes from the caller rather than being fixed.
                struCardCfg.dwEmployeeNo = dwEmployeeNo;  /********** 0 -- 无效，为了保证卡权限上传成功，可以随意的设置一个卡id；非0开始就好*****/
                struCardCfg.byName = byteName;
                struCardCfg.byRes2 = new byte[3];
                struCardCfg.byLockCode = new byte[8];       /*********本字段为设备强制为用户开锁的功能*******/
                struCardCfg.byRoomCode = new byte[8];       /*******用于控制目标按键*******/
                struCardCfg.byRes3 = new byte[83];
                struCardCfg.byBelongGroup = new byte[128]; /******** 用户所属组，支持8个组，置为0xff则为无效 *****/
               
                // The first session opened in this method is stopped here, before any record has
                // been sent into it.
                if (-1 != m_lSetCardCfgHandle)
                {
                    if (CHCNetSDK.NET_DVR_StopRemoteConfig(m_lSetCardCfgHandle))
                    {
                        m_lSetCardCfgHandle = -1;
                    }
                }
                // NET_DVR_CARD_CFG_V50 is a struct, so this copies its fields. The array fields
                // still refer to the same arrays as struCardCfg.
                CHCNetSDK.NET_DVR_CARD_CFG_V50 struCardCfg2 = struCardCfg;
                
                // The same condition struct is reused, now with byCheckCardNo 1. Its size is
                // unchanged.
                struCond.dwSize = (uint)Marshal.SizeOf(struCond);
                struCond.dwCardNum = 1;
                struCond.byCheckCardNo = 1;
                dwSize = Marshal.SizeOf(struCond);

                // A new unmanaged buffer is allocated; the previous one was already freed after
                // the first start.
                ptrCond = Marshal.AllocHGlobal(dwSize);
                Marshal.StructureToPtr(struCond, ptrCond, false);

                g_fSetGatewayCardCallback = new CHCNetSDK.RemoteConfigCallback(ProcessSetGatewayCardCallback);
                m_lSetCardCfgHandle = CHCNetSDK.NET_DVR_StartRemoteConfig(lUserID, CHCNetSDK.NET_DVR_SET_CARD_CFG_V50, ptrCond, dwSize, g_fSetGatewayCardCallback, Handle);
                if (-1 == m_lSetCardCfgHandle)
                {
                    // The ListViewItem is local and not added to any control, so the error code
                    // reaches only the console and the caller sees false.
                    ListViewItem item = new ListViewItem();
                    item.Text = "FAIL";
                    string str = string.Format("NET_DVR_SET_CARD_CFG_V50 FAIL, ERROR CODE {0}", CHCNetSDK.NET_DVR_GetLastError());
                    item.SubItems.Add(str);
                    Console.WriteLine(str);
                    Marshal.FreeHGlobal(ptrCond);

                    return false;
                }
                else
                {
                    ListViewItem item = new ListViewItem();
                    item.Text = "SUCC";
                    item.SubItems.Add("NET_DVR_SET_CARD_CFG_V50");

                }
                
                // Reached only when the second session opened; the condition buffer is freed
                // before the record is sent.
                Marshal.FreeHGlobal(ptrCond);
                struCardCfg2.byCardValid = 0;
                // The card is invalidated only if this send is accepted. The result is
                // SendCardData's acceptance flag.
                return SendCardData(struCardCfg2);
            }
        }

        /// <summary>
        /// 删除指定卡片信息
        /// </summary>
        /// <param name="cardID">卡片Id</param>
        /// <returns>返回删除信息是否成功的结果,TRUE表示成功,FALSE表示失败</returns>
        public Boolean RemoveByCardID(string cardID)
        {
            // Opens a card-set session and returns true as soon as it opens. This overload sends
            // no record, so the session stays open until the next card-set method stops it.
            if (-1 != m_lSetCardCfgHandle)
            {
                if (CHCNetSDK.NET_DVR_StopRemoteConfig(m_lSetCardCfgHandle))
                {
                    m_lSetCardCfgHandle = -1;
                }
            }

            CHCNetSDK.NET_DVR_CARD_CFG_COND struCond = new CHCNetSDK.NET_DVR_CARD_CFG_COND();
            struCond.dwSize = (uint)Marshal.SizeOf(struCond);
            struCond.dwCardNum = 1;

            int dwSize = Marshal.SizeOf(struCond);

            IntPtr ptrCond = Marshal.AllocHGlobal(dwSize);
            Marshal.StructureToPtr(struCond, ptrCond, false);

            g_fSetGatewayCardCallback = new CHCNetSDK.RemoteConfigCallback(ProcessSetGatewayCardCallback);
            m_lSetCardCfgHandle = CHCNetSDK.NET_DVR_StartRemoteConfig(lUserID, CHCNetSDK.NET_DVR_SET_CARD_CFG_V50, ptrCond, dwSize, g_fSetGatewayCardCallback, Handle);
            if (-1 == m_lSetCardCfgHandle)
            {
                Console.WriteLine("NET_DVR_SET_CARD_CFG_V50 operate fail");
                Marshal.FreeHGlobal(ptrCond);

                return false;
            }
            else
            {
                Console.WriteLine("NET_DVR_SET_CARD_CFG_V50 operate success");
                Marshal.FreeHGlobal(ptrCond);
                return true;
            }
        }

        /// <summary>
        /// 发送所有信息
        /// </summary>
        /// <param name="cardID"></param>
        public void SendAll(string cardID)
        {
            // Opens a card-set session for the given number and reports nothing back to the
            // caller, since the method is void and its ListViewItems are local.
            if (-1 != m_lSetCardCfgHandle)
            {
                if (CHCNetSDK.NET_DVR_StopRemoteConfig(m_lSetCardCfgHandle))
                {
                    m_lSetCardCfgHandle = -1;
                }
            }

            CHCNetSDK.NET_DVR_CARD_CFG_COND struCond = new CHCNetSDK.NET_DVR_CARD_CFG_COND();

            // The card number goes into byRes1 of the condition. CopyTo throws when it encodes
            // longer than ACS_CARD_NO_LEN bytes.
            byte[] sCardNo = System.Text.Encoding.Default.GetBytes(cardID);
            byte[] byteCardNo = new byte[CHCNetSDK.ACS_CARD_NO_LEN];

            sCardNo.CopyTo(byteCardNo, 0);
            struCond.byRes1 = byteCardNo;
            struCond.dwSize = (uint)Marshal.SizeOf(struCond);
            struCond.dwCardNum = 1;

            ushort.TryParse("", out struCond.wLocalControllerID);
            // byCheckCardNo is 0 for this session.
            struCond.byCheckCardNo = 0;

            int dwSize = Marshal.SizeOf(struCond);

            IntPtr ptrCond = Marshal.AllocHGlobal(dwSize);
            Marshal.StructureToPtr(struCond, ptrCond, false);
            
            g_fSetGatewayCardCallback = new CHCNetSDK.RemoteConfigCallback(ProcessSetGatewayCardCallback);
            // No record is sent after opening; the handle stays open in m_lSetCardCfgHandle.
            m_lSetCardCfgHandle = CHCNetSDK.NET_DVR_StartRemoteConfig(lUserID, CHCNetSDK.NET_DVR_SET_CARD_CFG_V50, ptrCond, dwSize, g_fSetGatewayCardCallback, Handle);
            if (-1 == m_lSetCardCfgHandle)
            {
                ListViewItem item = new ListViewItem();
                item.Text = "FAIL";
                string str = string.Format("NET_DVR_SET_CARD_CFG_V50 FAIL, ERROR CODE {0}", CHCNetSDK.NET_DVR_GetLastError());
                item.SubItems.Add(str);
                // The condition buffer is freed on both branches; only the failure branch returns
                // early.
                Marshal.FreeHGlobal(ptrCond);
                return;
            }
            else
            {
                ListViewItem item = new ListViewItem();
                item.Text = "SUCC";
                item.SubItems.Add("NET_DVR_SET_CARD_CFG_V50");

                Marshal.FreeHGlobal(ptrCond);
            }


        }


        /// <summary>
        /// Asks the device for face 1 linked to a card number and waits for
        /// ProcessGetFaceParamCallback. Returns true only when that callback sets IsFaceOK before
        /// about 3000 one-millisecond sleeps run out.
        /// </summary>
        public bool GetFacePic(string cardNo)
        {
            if (-1 != m_lGetFaceCfgHandle)
            {
                if (CHCNetSDK.NET_DVR_StopRemoteConfig(m_lGetFaceCfgHandle))
                {
                    m_lGetFaceCfgHandle = -1;
                }
            }

            // Condition for one face (dwFaceNum 1, byFaceID 1), with reader 0 enabled and every
            // other reader left 0.
            CHCNetSDK.NET_DVR_FACE_PARAM_COND struCond = new CHCNetSDK.NET_DVR_FACE_PARAM_COND();
            struCond.dwSize = (uint)Marshal.SizeOf(struCond);
            struCond.dwFaceNum = 1;
            struCond.byFaceID = 1;
            struCond.byEnableCardReader = new byte[CHCNetSDK.MAX_CARD_READER_NUM_512];
            struCond.byEnableCardReader[0] = 1;//人脸凭证
            struCond.byCardNo = new byte[CHCNetSDK.ACS_CARD_NO_LEN];
            // Face calls encode the card number as UTF-8, while the card methods use
            // Encoding.Default. Only ASCII numbers give the same bytes both ways.
            byte[] sCardNo = System.Text.Encoding.UTF8.GetBytes(cardNo);
            // Copies byte by byte with a bound check, so an over-long number returns false instead
            // of throwing. The check runs before any session is opened.
            for (int i = 0; i < sCardNo.Length; i++)
            {
                if (i >= struCond.byCardNo.Length)
                {
                    Console.WriteLine("card number length too long!");
                    return false;
                }
                struCond.byCardNo[i] = sCardNo[i];
            }
            int dwSize = Marshal.SizeOf(struCond);
            IntPtr ptrInBuf = Marshal.AllocHGlobal(dwSize);
            Marshal.StructureToPtr(struCond, ptrInBuf, false);
            g_fGetFaceParamCallback = new CHCNetSDK.RemoteConfigCallback(ProcessGetFaceParamCallback);
            // Opens the face-read session. The device's replies arrive on
            // ProcessGetFaceParamCallback.
            m_lGetFaceCfgHandle = CHCNetSDK.NET_DVR_StartRemoteConfig(lUserID, CHCNetSDK.NET_DVR_GET_FACE_PARAM_CFG, ptrInBuf, dwSize, g_fGetFaceParamCallback, Handle);
            if (-1 == m_lGetFaceCfgHandle)
            {
                Console.WriteLine("NET_DVR_GET_FACE_PARAM_CFG fail");
                Marshal.FreeHGlobal(ptrInBuf);
                return false;
            }
            else
            {
                Console.WriteLine("NET_DVR_GET_FACE_PARAM_CFG success");
                // The condition buffer is freed right after the start call; nothing is sent
                // afterwards, since the condition alone defines the read.
                Marshal.FreeHGlobal(ptrInBuf);
                // IsRead and IsFaceOK are shared with PutfacePic, and IsRead is also cleared by
                // ProcessGetGatewayCardCallback, so overlapping face and card calls overwrite each
                // other's results. IsFaceOK is cleared here, once per read.
                IsRead = false;
                IsFaceOK = false;
                int i = 0;
                // Ends on the first face callback or after 3000 iterations.
                while (!IsRead && (i < 3000))
                {
                    System.Threading.Thread.Sleep(1);

                    i++;
                }

                // Same non-short-circuit pattern as the card read. A timeout (i equal to 3000)
                // always gives false, even if IsFaceOK was set late.
                return (IsFaceOK&(i < 3000));
            }

        }

        /// <summary>
        /// Every callback sets IsRead last, and IsFaceOK only on a face or a success status.
        /// GetFacePic's wait therefore ends at the first callback, even a PROCESSING status.
        /// </summary>
        private void ProcessGetFaceParamCallback(UInt32 dwType, IntPtr lpBuffer, UInt32 dwBufLen, IntPtr pUserData)
        {
            // Status callbacks carry a 32-bit code at the start of lpBuffer.
            if (dwType == CHCNetSDK.NET_SDK_CALLBACK_TYPE_STATUS) //获取状态
            {
                UInt32 dwState = (UInt32)Marshal.ReadInt32(lpBuffer);
                if (dwState == CHCNetSDK.NET_SDK_CALLBACK_STATUS_PROCESSING)
                {
                    Console.WriteLine("GetFaceParam Processing");
                }
                else if (dwState == CHCNetSDK.NET_SDK_CALLBACK_STATUS_FAILED)
                {
                    Console.WriteLine("GetFaceParam Failed");
                    // Posts message 1002 to the window handle passed as user data (this.Handle).
                    // Every final status posts it; the processing status does not.
                    CHCNetSDK.PostMessage(pUserData, 1002, 0, 0);
                }
                else if (dwState == CHCNetSDK.NET_SDK_CALLBACK_STATUS_SUCCESS)
                {
                    Console.WriteLine("GetFaceParam Success");
                    CHCNetSDK.PostMessage(pUserData, 1002, 0, 0);
                    // Only the success status sets IsFaceOK among the status branches.
                    IsFaceOK = true;
                }
                else if (dwState == CHCNetSDK.NET_SDK_CALLBACK_STATUS_EXCEPTION)
                {
                    Console.WriteLine("GetFaceParam Exception");
                    CHCNetSDK.PostMessage(pUserData, 1002, 0, 0);
                }
                else
                {
                    Console.WriteLine("Unknown Status");
                    CHCNetSDK.PostMessage(pUserData, 1002, 0, 0);
                }
            }

            else if (dwType == CHCNetSDK.NET_SDK_CALLBACK_TYPE_DATA) //获取数据
            {
                // The face record is copied out of the native buffer before its fields are read.
                CHCNetSDK.NET_DVR_FACE_PARAM_CFG struFaceCfg = (CHCNetSDK.NET_DVR_FACE_PARAM_CFG)Marshal.PtrToStructure(lpBuffer, typeof(CHCNetSDK.NET_DVR_FACE_PARAM_CFG));
                // A reader-0 value other than 1 is only logged and does not stop IsFaceOK from
                // being set below.
                if (struFaceCfg.byEnableCardReader[0] != 1)
                {
                    Console.WriteLine("GetFaceParam Return Failed");
                }


                // A non-zero face length is what counts as a face returned. The picture bytes
                // themselves are not copied.
                if (struFaceCfg.dwFaceLen != 0)//dwFaceLen是前端返回的人脸大小，不为0代表有人脸图片返回
                {
                    IsFaceOK = true;
                    Console.WriteLine("GetFaceParam Return success");
                }
            }

            

            // Set on every callback, including processing and unknown statuses.
            IsRead = true;
        }


        /// <summary>
        /// Starts a face-capture session and returns at once. Any picture is handled later by
        /// ProcessGetFacePicCallback, and this method reports no result to the caller.
        /// </summary>
        public void CaptureFacePic()
        {
            // Stops a capture session left from an earlier call; the field resets only if the stop
            // succeeds.
            if (-1 != m_lGetFacePicHandle)
            {
                if (CHCNetSDK.NET_DVR_StopRemoteConfig(m_lGetFacePicHandle))
                {
                    m_lGetFacePicHandle = -1;
                }
            }

            // The capture condition sets only its size; every other field stays at its default.
            CHCNetSDK.NET_DVR_CAPTURE_FACE_COND struCond = new CHCNetSDK.NET_DVR_CAPTURE_FACE_COND();
            struCond.dwSize = (uint)Marshal.SizeOf(struCond);

            int dwSize = Marshal.SizeOf(struCond);

            IntPtr ptrCond = Marshal.AllocHGlobal(dwSize);
            Marshal.StructureToPtr(struCond, ptrCond, false);


            g_fGetFacePicCallback = new CHCNetSDK.RemoteConfigCallback(ProcessGetFacePicCallback);
            // The capture uses its own handle field, so it does not disturb the card or
            // face-parameter sessions.
            m_lGetFacePicHandle = CHCNetSDK.NET_DVR_StartRemoteConfig(lUserID, CHCNetSDK.NET_DVR_CAPTURE_FACE_INFO, ptrCond, dwSize, g_fGetFacePicCallback, Handle);
            if (-1 == m_lGetFacePicHandle)
            {
                Console.WriteLine("NET_DVR_CAPTURE_FACE_INFO operate fail");
            }
            else
            {
                Console.WriteLine("NET_DVR_CAPTURE_FACE_INFO operate success");
            }

            
            // The condition buffer is freed whether the start succeeded or failed.
            Marshal.FreeHGlobal(ptrCond);
        }


        /// <summary>
        /// Status callbacks post message 1003 to the user-data handle on every final status. Data
        /// callbacks write the captured picture to a file, and no flag is set in either case.
        /// </summary>
        private void ProcessGetFacePicCallback(UInt32 dwType, IntPtr lpBuffer, UInt32 dwBufLen, IntPtr pUserData)
        {
            if (dwType == CHCNetSDK.NET_SDK_CALLBACK_TYPE_STATUS) //获取状态
            {
                UInt32 dwState = (UInt32)Marshal.ReadInt32(lpBuffer);
                if (dwState == CHCNetSDK.NET_SDK_CALLBACK_STATUS_PROCESSING)
                {
                    Console.WriteLine("GetFacePicture Processing");
                }
                else if (dwState == CHCNetSDK.NET_SDK_CALLBACK_STATUS_FAILED)
                {
                    Console.WriteLine("GetFacePicture Failed");
                    CHCNetSDK.PostMessage(pUserData, 1003, 0, 0);
                }
                else if (dwState == CHCNetSDK.NET_SDK_CALLBACK_STATUS_SUCCESS)
                {
                    Console.WriteLine("GetFacePicture Success");
                    CHCNetSDK.PostMessage(pUserData, 1003, 0, 0);

                }
                else if (dwState == CHCNetSDK.NET_SDK_CALLBACK_STATUS_EXCEPTION)
                {
                    Console.WriteLine("GetFaceParam Exception");
                    CHCNetSDK.PostMessage(pUserData, 1003, 0, 0);
                }
                else
                {
                    Console.WriteLine("Unknown Status");
                    CHCNetSDK.PostMessage(pUserData, 1003, 0, 0);
                }
            }

            else if (dwType == CHCNetSDK.NET_SDK_CALLBACK_TYPE_DATA) //获取数据
            {
                // The capture record holds a size and a pointer to picture bytes held by the SDK.
                CHCNetSDK.NET_DVR_CAPTURE_FACE_CFG struFaceCfg = (CHCNetSDK.NET_DVR_CAPTURE_FACE_CFG)Marshal.PtrToStructure(lpBuffer, typeof(CHCNetSDK.NET_DVR_CAPTURE_FACE_CFG));


                // A size of 0 means no picture was returned, and no file is touched.
                if (struFaceCfg.dwFacePicSize != 0)//dwFacePicSize是前端返回的人脸大小，不为0代表有人脸图片返回
                {
                    //下面是把SDK返回的图片保存到文件，名字可以自己取
                    FileStream fs = new FileStream("e:\\test_picture.jpg", FileMode.Create);
                    // dwFacePicSize is narrowed to int for the copy.
                    int iLen = (int)struFaceCfg.dwFacePicSize;
                    byte[] by = new byte[iLen];
                    // Copies the picture out of SDK memory into a managed array during the
                    // callback, while the pointer is still in use by the SDK.
                    System.Runtime.InteropServices.Marshal.Copy(struFaceCfg.pFacePicBuffer, by, 0, iLen);
                    // FileMode.Create truncates an existing file, so each captured picture
                    // replaces the previous one at the same fixed path.
                    fs.Write(by, 0, iLen);
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Uploads a picture file as face 1 for a card number. Returns "OK!" when the send call is
        /// accepted, or a text message for the first check that fails; the device's own verdict
        /// arrives later on ProcessSetFaceParamCallback.
        /// </summary>
        public string PutfacePic(string cardNo,string picPath)
        {
            // Clears the three flags that ProcessSetFaceParamCallback sets. This method returns
            // without waiting on them.
            this.IsRead = false ;
            this.IsFaceOK = false;
            this.IsFilad = false;

            // A leftover upload session is stopped first; its handle resets only when the stop
            // succeeds.
            if (-1 != m_lSetFaceCfgHandle)
            {
                if (CHCNetSDK.NET_DVR_StopRemoteConfig(m_lSetFaceCfgHandle))
                {
                    m_lSetFaceCfgHandle = -1;
                }
            }

            CHCNetSDK.NET_DVR_FACE_PARAM_COND struCond = new CHCNetSDK.NET_DVR_FACE_PARAM_COND();
            struCond.dwSize = (uint)Marshal.SizeOf(struCond);
            struCond.dwFaceNum = 1;
            struCond.byFaceID = 1;
            struCond.byEnableCardReader = new byte[CHCNetSDK.MAX_CARD_READER_NUM_512];
            struCond.byEnableCardReader[0] = 1;//人脸凭证
            struCond.byCardNo = new byte[CHCNetSDK.ACS_CARD_NO_LEN];
            byte[] sCardNo = System.Text.Encoding.UTF8.GetBytes(cardNo);

            // The bound check returns a message instead of throwing when the number is longer than
            // ACS_CARD_NO_LEN bytes.
            for (int i = 0; i < sCardNo.Length; i++)
            {
                if (i >= struCond.byCardNo.Length)
                {
                    Console.WriteLine("card number length too long!");
                    return "card number length too long!";
                }
                struCond.byCardNo[i] = sCardNo[i];
            }

            int dwSize = Marshal.SizeOf(struCond);

            IntPtr ptrCond = Marshal.AllocHGlobal(dwSize);
            Marshal.StructureToPtr(struCond, ptrCond, false);
            g_fSetFaceParamCallback = new CHCNetSDK.RemoteConfigCallback(ProcessSetFaceParamCallback);
            // Whatever the start returns, the method goes on to build and send the face record.
            m_lSetFaceCfgHandle = CHCNetSDK.NET_DVR_StartRemoteConfig(lUserID, CHCNetSDK.NET_DVR_SET_FACE_PARAM_CFG, ptrCond, dwSize, g_fSetFaceParamCallback, Handle);
            if (-1 == m_lSetFaceCfgHandle)
            {
                Console.WriteLine("NET_DVR_SET_FACE_PARAM_CFG operate fail");
            }
            else
            {
                Console.WriteLine("NET_DVR_SET_FACE_PARAM_CFG operate success");
            }
            
            // The condition buffer is no longer needed once the start call returns.
            Marshal.FreeHGlobal(ptrCond);
            CHCNetSDK.NET_DVR_FACE_PARAM_CFG struCfg = new CHCNetSDK.NET_DVR_FACE_PARAM_CFG();
            struCfg.dwSize = (uint)Marshal.SizeOf(struCfg);
            // Face 1, data type 1, reader 0 enabled, matching the condition above.
            struCfg.byFaceID = 1;
            struCfg.byFaceDataType = 1;//人脸图片数据
            struCfg.byEnableCardReader = new byte[CHCNetSDK.MAX_CARD_READER_NUM_512];
            struCfg.byEnableCardReader[0] = 1;//人脸凭证

            struCfg.byCardNo = new byte[CHCNetSDK.ACS_CARD_NO_LEN];
            // The card number is encoded and bounds-checked a second time for the record itself.
            byte[] sCardNo1 = System.Text.Encoding.UTF8.GetBytes(cardNo);
            for (int i = 0; i < sCardNo1.Length; i++)
            {
                if (i >= struCfg.byCardNo.Length)
                {
                    Console.WriteLine("card number length too long!");
                    return "card number length too long!";
                }
                struCfg.byCardNo[i] = sCardNo1[i];
            }

            // The file checks run after the upload session has already been opened; an early
            // return leaves it open until the next PutfacePic stops it.
            if (!File.Exists(picPath))
            {
                 Console.WriteLine("The face picture does not exist!");
                return "The face picture does not exist!";
            }

            byte[] byFaceData = File.ReadAllBytes(picPath);

            // An empty file is rejected.
            if (byFaceData.Length == 0)
            {
                Console.WriteLine("The face picture is 0k,please input another picture!");
                return "The face picture is 0k,please input another picture!";
            }

            // The limit is 200 * 1024 = 204800 bytes. A file of exactly 204800 bytes passes, and
            // 204801 is rejected.
            if (byFaceData.Length > 200 * 1024)
            {
                Console.WriteLine("The face picture is larger than 200k,please input another picture!");
                return "The face picture is larger than 200k,please input another picture!";
            }

            struCfg.dwFaceLen = (uint)byFaceData.Length;
            int dwFaceLen = (int)struCfg.dwFaceLen;
            // The picture bytes go into their own unmanaged buffer, and the struct carries only
            // the pointer and the length.
            struCfg.pFaceBuffer = Marshal.AllocHGlobal(dwFaceLen);
            Marshal.Copy(byFaceData, 0, struCfg.pFaceBuffer, dwFaceLen);
            // The struct's size excludes the picture, because pFaceBuffer is a pointer field.
            uint dwInBufLen = (uint)Marshal.SizeOf(struCfg);

            IntPtr ptrInBuf = Marshal.AllocHGlobal((Int32)dwInBufLen);
            Marshal.StructureToPtr(struCfg, ptrInBuf, false);
            // "OK!" means only that the send was accepted.
            string result = "OK!";
            // Face data is sent as ENUM_ACS_INTELLIGENT_IDENTITY_DATA, unlike card records, which
            // use ENUM_ACS_SEND_DATA.
            if (!CHCNetSDK.NET_DVR_SendRemoteConfig(m_lSetFaceCfgHandle, (uint)CHCNetSDK.ENUM_ACS_INTELLIGENT_IDENTITY_DATA, ptrInBuf, dwInBufLen))
            {
                Console.WriteLine("set face picture failed!");
                result = "set face picture failed!";
            }
            // Both unmanaged buffers are freed after the send returns, on success and on failure
            // alike.
            Marshal.FreeHGlobal(struCfg.pFaceBuffer);
            Marshal.FreeHGlobal(ptrInBuf);

            return result;
            
        }

        /// <summary>
        /// Sets IsFaceOK on a success status and IsFilad when reader 0 reports a receive status
        /// other than 1. IsRead is set at the end of every call, and each final status posts
        /// message 1001 to the user-data handle.
        /// </summary>
        private void ProcessSetFaceParamCallback(UInt32 dwType, IntPtr lpBuffer, UInt32 dwBufLen, IntPtr pUserData)
        {
            if (dwType == CHCNetSDK.NET_SDK_CALLBACK_TYPE_STATUS) //获取状态
            {
                // The status code is read from the first four bytes of lpBuffer.
                UInt32 dwState = (UInt32)Marshal.ReadInt32(lpBuffer);
                if (dwState == CHCNetSDK.NET_SDK_CALLBACK_STATUS_PROCESSING)
                {
                    Console.WriteLine("SetFaceParam Processing");
                }
                else if (dwState == CHCNetSDK.NET_SDK_CALLBACK_STATUS_FAILED)
                {
                    Console.WriteLine("SetFaceParam Failed");
                    CHCNetSDK.PostMessage(pUserData, 1001, 0, 0);
                }
                else if (dwState == CHCNetSDK.NET_SDK_CALLBACK_STATUS_SUCCESS)
                {
                    Console.WriteLine("SetFaceParam Success");
                    CHCNetSDK.PostMessage(pUserData, 1001, 0, 0);
                    // The only branch that marks the upload as OK.
                    IsFaceOK = true;
                }
                else if (dwState == CHCNetSDK.NET_SDK_CALLBACK_STATUS_EXCEPTION)
                {
                    Console.WriteLine("SetFaceParam Exception");
                    CHCNetSDK.PostMessage(pUserData, 1001, 0, 0);
                }
                else
                {
                    Console.WriteLine("Unknown Status");
                    CHCNetSDK.PostMessage(pUserData, 1001, 0, 0);
                }
            }

            else if (dwType == CHCNetSDK.NET_SDK_CALLBACK_TYPE_DATA) //获取数据
            {
                // Data callbacks carry a per-reader receive status; only element 0 is checked,
                // matching the single reader enabled in PutfacePic.
                CHCNetSDK.NET_DVR_FACE_PARAM_STATUS struFaceCfg = (CHCNetSDK.NET_DVR_FACE_PARAM_STATUS)Marshal.PtrToStructure(lpBuffer, typeof(CHCNetSDK.NET_DVR_FACE_PARAM_STATUS));
                if (struFaceCfg.byCardReaderRecvStatus[0] != 1)
                {
                    Console.WriteLine("SetFaceParam Return Failed：byCardReaderRecvStatus " + struFaceCfg.byCardReaderRecvStatus[0]);
                    // IsFilad and IsFaceOK can both end up true if a reader failure is followed by
                    // a success status.
                    IsFilad = true;
                }
            }
            // Set on every callback, status or data, after the other flags.
            this.IsRead = true;   
        }

        /// <summary>
        /// Stores the outcome of an asynchronous login. Device info is copied only when dwResult is
        /// 1, while the result code and user ID are recorded for every call into fields that
        /// lUserID-based calls do not read.
        /// </summary>
        public void AsynLoginMsgCallback(Int32 lUserID, uint dwResult, ref CHCNetSDK.NET_DVR_DEVICEINFO_V30 lpDeviceInfo, IntPtr pUser)
        {
            if (dwResult == 1)
            {
                m_struDeviceInfo = lpDeviceInfo;
            }

            m_AysnLoginResult = dwResult;
            m_iUserID = lUserID;
        }

        /// <summary>
        /// Logs the progress of every card-set session and sets no flags. The set and remove
        /// methods therefore report only whether their send call was accepted; data-type callbacks
        /// are ignored.
        /// </summary>
        private void ProcessSetGatewayCardCallback(UInt32 dwType, IntPtr lpBuffer, UInt32 dwBufLen, IntPtr pUserData)
        {
            if (dwType == CHCNetSDK.NET_SDK_CALLBACK_TYPE_STATUS) //获取状态 
            {
                UInt32 dwState = (UInt32)Marshal.ReadInt32(lpBuffer);

                // The processing status is the one logged as "Send SUCC".
                if (dwState == CHCNetSDK.NET_SDK_CALLBACK_STATUS_PROCESSING)
                {
                    Console.WriteLine("Send SUCC");
                }
                else if (dwState == CHCNetSDK.NET_SDK_CALLBACK_STATUS_FAILED)
                {
                    // Failure, finish and exception statuses are only logged; they change nothing
                    // the caller can read.
                    Console.WriteLine("NET_DVR_SET_CARD_CFG_V50 Set Failed");
                }
                else if (dwState == CHCNetSDK.NET_SDK_CALLBACK_STATUS_SUCCESS)
                {

                    Console.WriteLine("NET_DVR_SET_CARD_CFG_V50 Set finish");
                }
                else if (dwState == CHCNetSDK.NET_SDK_CALLBACK_STATUS_EXCEPTION)
                {
                    Console.WriteLine("NET_DVR_SET_CARD_CFG_V50 Set Exception");
                }
            }
        }
    }
}
